namespace DataModels.ApiModels.SoftPhone;

/// <summary>
/// Represents the current state of a call
/// </summary>
public enum CallState
{
    /// <summary>No active call</summary>
    Idle = 0,
    /// <summary>Outbound call being initiated</summary>
    Initiating = 1,
    /// <summary>Inbound call ringing</summary>
    Ringing = 2,
    /// <summary>Connecting to the call</summary>
    Connecting = 3,
    /// <summary>Call is active</summary>
    Connected = 4,
    /// <summary>Call is on hold</summary>
    OnHold = 5,
    /// <summary>Call is being transferred</summary>
    Transferring = 6,
    /// <summary>Call is ending</summary>
    Ending = 7,
    /// <summary>Call has ended</summary>
    Ended = 8,
    /// <summary>Call failed</summary>
    Failed = 9,
    /// <summary>Call is held by the far end</summary>
    HoldingRemotely = 10
}
