namespace Softphone.Mobile.Core.Services.Platform;

/// <summary>
/// Event args for outgoing call from CallKit "Recents" button
/// </summary>
public class CallKitOutgoingCallEventArgs : EventArgs
{
    /// <summary>
    /// Phone number to call
    /// </summary>
    public string PhoneNumber { get; }
    
    /// <summary>
    /// CallKit UUID that the iOS side has already reported to the system.
    /// </summary>
    public string CallKitUuid { get; }

    /// <summary>
    /// Both values are stored as given, with no null or empty check.
    /// </summary>
    public CallKitOutgoingCallEventArgs(string phoneNumber, string callKitUuid)
    {
        PhoneNumber = phoneNumber;
        CallKitUuid = callKitUuid;
    }
}
