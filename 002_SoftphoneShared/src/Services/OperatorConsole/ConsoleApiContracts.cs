namespace Softphone.Shared.Services.OperatorConsole;

/// <summary>
/// Typed failure for every Operator Console API call. The caller maps this to
/// localized strings; it never carries a user-facing string itself.
/// </summary>
public enum ConsoleApiError
{
    /// <summary>
    /// Any failure not covered by the more specific values.
    /// </summary>
    Unexpected,

    /// <summary>No API access token is held.</summary>
    NotSignedIn,

    /// <summary>Authentication worked but the account lacks the required permission.</summary>
    Forbidden,

    /// <summary>
    /// The requested call or resource does not exist.
    /// </summary>
    NotFound,

    /// <summary>Claim conflict, or the call has already ended.</summary>
    Conflict,

    /// <summary>A rate limit was hit.</summary>
    RateLimited,

    /// <summary>No connectivity, timeout, or TLS failure.</summary>
    Unreachable,
}

/// <summary>The console actions.</summary>
public enum ConsoleAction
{
    /// <summary>
    /// Read-only access to the board.
    /// </summary>
    View,
    Originate,
    Transfer,
    Pickup,
    Hangup,
    /// <summary>
    /// Dialing a number outside the phone system.
    /// </summary>
    ExternalDial,
    /// <summary>
    /// Monitor modes: Listen only hears, Whisper speaks to the agent alone, and Barge joins the
    /// call.
    /// </summary>
    MonitorListen,
    MonitorWhisper,
    MonitorBarge,
}

/// <summary>The lamp state shown for an extension on the console board.</summary>
public enum ConsoleLamp
{
    /// <summary>
    /// The state before any data has been received.
    /// </summary>
    Unknown,
    Idle,
    Ringing,
    Calling,
    Busy,
    Held,
    /// <summary>
    /// The extension is not registered or not reachable.
    /// </summary>
    Offline,
    /// <summary>
    /// No live state feed is subscribed for the extension.
    /// </summary>
    Unsubscribed,
    /// <summary>
    /// The extension is on the board but its state is not monitored.
    /// </summary>
    Unmonitored,
}
