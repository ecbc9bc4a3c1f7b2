namespace DataModels.ApiModels.OperatorConsole;

/// <summary>
/// Supervisor mode for a specific call leg. Orthogonal to call state (hold, queue, etc).
/// </summary>
public enum ConsoleMonitorMode
{
    /// <summary>One-way inbound audio - supervisor hears both agent and caller, silent to both.</summary>
    Listen,

    /// <summary>Two-way agent audio - supervisor speaks to agent only, caller does not hear.</summary>
    Whisper,

    /// <summary>Three-way - all parties hear each other, supervisor promoted to full participant.</summary>
    Barge
}

/// <summary>
/// Where a monitor call's audio is delivered: the supervisor's registered handset
/// (the default, and preferred) or their browser.
/// </summary>
public enum MonitorDelivery
{
    /// <summary>Ring the supervisor's SIP-registered handset.</summary>
    Handset,

    /// <summary>Relay audio to a browser via a media WebSocket.</summary>
    Browser
}
