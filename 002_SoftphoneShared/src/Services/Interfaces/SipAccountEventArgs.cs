using Softphone.Shared.Models;

namespace Softphone.Shared.Services.Interfaces;

public class SipAccountEventArgs : EventArgs
{
    public SipAccount Account { get; }

    public SipAccountEventArgs(SipAccount account)
    {
        Account = account;
    }
}
