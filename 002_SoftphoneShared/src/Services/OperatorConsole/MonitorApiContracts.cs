namespace Softphone.Shared.Services.OperatorConsole;

/// <summary>How a monitor session's leg was matched.</summary>
public enum MonitorClaimBasis
{
    /// <summary>
    /// Matched by a SIP header on the leg.
    /// </summary>
    Header,
    CallerId,
    /// <summary>
    /// Matched by the leg's caller ID.
    /// </summary>
    Correlation,
}

/// <summary>Lifecycle of a monitor session.</summary>
public enum MonitorSessionState
{
    /// <summary>
    /// Waiting for the monitor media leg to arrive.
    /// </summary>
    AwaitingLeg,
    Active,
    Failed,
    Ended,
}
