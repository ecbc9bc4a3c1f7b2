namespace DataModels.ApiModels.ServiceBus;

/// <summary>
/// Canonical call lifecycle event names emitted by producers (Provisioner,
/// Call Transfer Service, call hooks service) and consumed by downstream
/// subscribers (CDR writer, recording trigger, voicemail pipeline, transcription,
/// queue monitor, operator console pub/sub). Values are transmitted as integers
/// to match call-state enum conventions elsewhere in the codebase.
/// </summary>
public enum CallEventType
{
    /// <summary>
    /// The numbers are grouped in blocks of ten: lifecycle 1-7, queue 10s, IVR 20s, bridge 30s. A
    /// new event goes in its block's gap, and existing numbers must never be reused.
    /// </summary>
    CallStarted                    = 1,
    CallRinging                    = 2,
    CallAnswered                   = 3,
    CallHeld                       = 4,
    CallResumed                    = 5,
    CallTransferred                = 6,
    CallEnded                      = 7,

    EnteredQueue                   = 10,
    LeftQueue                      = 11,
    QueuePositionChanged           = 12,

    EnteredIvr                     = 20,
    IvrInput                       = 21,

    BridgeAttempt                  = 30,
    BridgeSuccess                  = 31,
    BridgeFailed                   = 32
}
