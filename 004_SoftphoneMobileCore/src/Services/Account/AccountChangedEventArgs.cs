/*
 * Event data that pairs an account with the kind of change made to it; both values are fixed at
 * construction.
 */
using Softphone.Shared.Models.Accounts;

namespace Softphone.Mobile.Core.Services.Account;

public class AccountChangedEventArgs : EventArgs
{
    public AccountBase Account { get; }
    public AccountChangeType ChangeType { get; }

    public AccountChangedEventArgs(AccountBase account, AccountChangeType changeType)
    {
        Account = account;
        ChangeType = changeType;
    }
}
