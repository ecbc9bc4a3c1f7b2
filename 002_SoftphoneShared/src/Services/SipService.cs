using DataModels.ApiModels.SoftPhone;

namespace Softphone.Shared.Services;

/// <summary>
/// Event args for call-related events
/// </summary>
public class SipServiceCallEventArgs : EventArgs
{
    /// <summary>
    /// Identifier of the call this event is about; every constructor call must supply it along with
    /// remote party and direction.
    /// </summary>
    public string CallId { get; }
    public string RemoteParty { get; }
    public CallDirection Direction { get; }
    public string? DisplayName { get; }
    public string? Reason { get; }
    /// <summary>
    /// Null when the event is not tied to a configured account; AccountName follows the same rule.
    /// </summary>
    public Guid? AccountId { get; }
    public string? AccountName { get; }

    /// <summary>Server-side call ID for API logging (null if not yet known or failed)</summary>
    public Guid? SystemCallId { get; }

    /// <summary>Custom X-* headers received with the incoming INVITE (null when not applicable)</summary>
    public IReadOnlyDictionary<string, string>? CustomHeaders { get; }

    /// <summary>
    /// Only callId, remoteParty and direction are required; every other value defaults to null when
    /// the caller omits it.
    /// </summary>
    public SipServiceCallEventArgs(string callId, string remoteParty, CallDirection direction,
        string? reason = null, string? displayName = null, Guid? accountId = null,
        string? accountName = null, Guid? systemCallId = null,
        IReadOnlyDictionary<string, string>? customHeaders = null)
    {
        CallId = callId;
        RemoteParty = remoteParty;
        Direction = direction;
        Reason = reason;
        DisplayName = displayName;
        AccountId = accountId;
        AccountName = accountName;
        SystemCallId = systemCallId;
        CustomHeaders = customHeaders;
    }
}

/// <summary>
/// Event args for MWI (message waiting indicator) events
/// </summary>
public class SipServiceMwiEventArgs : EventArgs
{
    public bool HasMessages { get; }
    public int NewMessages { get; }
    public int OldMessages { get; }
    public string? Account { get; }

    /// <summary>
    /// HasMessages is passed in separately, so it is not derived from the two counts and may
    /// disagree with them.
    /// </summary>
    public SipServiceMwiEventArgs(bool hasMessages, int newMessages, int oldMessages, string? account = null)
    {
        HasMessages = hasMessages;
        NewMessages = newMessages;
        OldMessages = oldMessages;
        Account = account;
    }
}
