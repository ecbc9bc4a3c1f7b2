namespace Softphone.Shared.Services.Interfaces;

/// <summary>SIP dialog state as understood by the shared core, independent of
/// any platform's native transport naming.</summary>
public enum SipEngineCallState
{
    /// <summary>
    /// The state before any dialog activity has started.
    /// </summary>
    Idle,
    Calling,
    Ringing,
    Answered,
    Held,
    /// <summary>
    /// Terminal state; the call will not leave it.
    /// </summary>
    Ended
}
