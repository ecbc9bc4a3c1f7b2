using Softphone.Mobile.Core.Models.Call;
using Softphone.Shared.Models;
using Softphone.Shared.Services;
using DataModels.ApiModels.SoftPhone;

namespace Softphone.Mobile.Core.Services.Platform;

/// <summary>
/// Android equivalent of CallKit — registers both incoming and outgoing calls with the
/// platform telecom framework.
/// </summary>
public interface IConnectionService
{
    /// <summary>One-time telecom registration.</summary>
    Task ConfigureConnectionServiceAsync();

    /// <summary>Registers an incoming call with the telecom framework.</summary>
    Task AddIncomingCallAsync(CallRecord call);

    /// <summary>Registers an outbound call with the telecom framework.</summary>
    Task AddOutgoingCallAsync(CallRecord call);

    /// <summary>Pushes a call state transition into the telecom framework.</summary>
    Task UpdateCallStateAsync(string callId, CallState status);

    /// <summary>Mirrors a hold change into the telecom framework so the system in-call UI matches our visuals.</summary>
    Task SetCallOnHoldAsync(string callId, bool onHold);

    /// <summary>Mirrors a mute change into the framework.</summary>
    Task MuteCallAsync(string callId, bool muted);

    /// <summary>Ends a call from our app side.</summary>
    Task EndCallAsync(string callId);

    /// <summary>Raised when the user answers from the system UI.</summary>
    event EventHandler<string>? CallAnswered;

    /// <summary>Raised when the user rejects an incoming call from the system UI without ever answering.</summary>
    event EventHandler<string>? CallRejected;

    /// <summary>Raised when the user ends the call from the system UI.</summary>
    event EventHandler<string>? CallEnded;

    /// <summary>Raised when the user holds via the system in-call UI.</summary>
    event EventHandler<string>? CallHeld;

    /// <summary>Raised when the user un-holds via the system in-call UI.</summary>
    event EventHandler<string>? CallUnheld;

    /// <summary>Raised when the user mutes via the system in-call UI.</summary>
    event EventHandler<string>? CallMuted;

    /// <summary>Raised when the user un-mutes via the system in-call UI.</summary>
    event EventHandler<string>? CallUnmuted;

    /// <summary>Raised when the user sends DTMF from the system in-call UI keypad — session callId plus the digit string.</summary>
    event EventHandler<(string callId, string digit)>? DtmfSent;
}
