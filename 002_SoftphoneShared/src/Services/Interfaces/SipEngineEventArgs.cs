namespace Softphone.Shared.Services.Interfaces;

/// <summary>An outbound proxy a SIP engine may be asked to route through.</summary>
public sealed class SipOutboundProxy
{
}

/// <summary>Raised by an <see cref="ISipEngine"/> when an INVITE for the registered account arrives.</summary>
public sealed class SipEngineIncomingCallEventArgs : EventArgs
{
    public ICall Call { get; }
    public string RemoteNumber { get; }
    public string? CallerName { get; }
    /// <summary>Wanted X-* headers of the INVITE, or null when it carried none.</summary>
    public IReadOnlyDictionary<string, string>? CustomHeaders { get; }

    public SipEngineIncomingCallEventArgs(ICall call, string remoteNumber, string? callerName,
        IReadOnlyDictionary<string, string>? customHeaders)
    {
        Call = call;
        RemoteNumber = remoteNumber;
        CallerName = callerName;
        CustomHeaders = customHeaders;
    }
}

/// <summary>One state transition of a call handled by an <see cref="ISipEngine"/>.</summary>
public sealed class SipEngineCallStateEventArgs : EventArgs
{
    public string CallId { get; }
    public SipEngineCallState NewState { get; }
    /// <summary>Why the call ended (SIP status or local cause); null for other states.</summary>
    public string? Reason { get; }

    public SipEngineCallStateEventArgs(string callId, SipEngineCallState newState, string? reason = null)
    {
        CallId = callId;
        NewState = newState;
        Reason = reason;
    }
}

/// <summary>A message-summary NOTIFY (RFC 3842) for the registered account.</summary>
public sealed class SipEngineMwiEventArgs : EventArgs
{
    public bool HasMessages { get; }
    public int NewMessages { get; }
    public int OldMessages { get; }
    public string? Account { get; }
    /// <summary>True when the counts were read from the NOTIFY body itself.</summary>
    public bool RawBody { get; }

    public SipEngineMwiEventArgs(bool hasMessages, int newMessages, int oldMessages, string? account, bool rawBody)
    {
        HasMessages = hasMessages;
        NewMessages = newMessages;
        OldMessages = oldMessages;
        Account = account;
        RawBody = rawBody;
    }
}
