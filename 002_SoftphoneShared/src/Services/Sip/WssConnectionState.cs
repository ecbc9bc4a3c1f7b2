namespace Softphone.Shared.Services.Sip;

/// <summary>State of a secure WebSocket connection.</summary>
public enum WssConnectionState
{
    /// <summary>
    /// The state before any connection attempt.
    /// </summary>
    Idle,
    Connecting,
    Connected,
    /// <summary>
    /// Trying to restore a connection that dropped.
    /// </summary>
    Reconnecting,
    /// <summary>
    /// Terminal state after the connection has been shut down.
    /// </summary>
    Closed,
}
