using Softphone.Mobile.Core.Models.Call;
using Softphone.Shared.Models;
using Softphone.Shared.Services;

namespace Softphone.Mobile.Core.Services.Platform;

/// <summary>
/// iOS CallKit bridge — surfaces native incoming/outgoing call UI and lock-screen integration,
/// and lets push-driven calls be reported to the system.
/// </summary>
public interface ICallKitService
{
    /// <summary>One-time CallKit setup with the localized name shown on incoming-call banners and lock-screen UI.</summary>
    Task ConfigureCallKitAsync(string localizedName);

    /// <summary>Reports a brand-new incoming call so iOS can ring the device, returns the new CallKit UUID.</summary>
    Task<string> ReportIncomingCallAsync(CallRecord call, string? sipCallId = null);

    /// <summary>Marks an outbound CallKit call as "Connecting…".</summary>
    Task ReportOutgoingCallStartedConnectingAsync(string callId);

    /// <summary>Marks an outbound CallKit call as fully connected.</summary>
    Task ReportOutgoingCallConnectedAsync(string callId);

    /// <summary>Ends a CallKit call by its callId.</summary>
    Task EndCallAsync(string callId);

    /// <summary>Ends a CallKit call by its CallKit UUID.</summary>
    Task EndCallByCallKitUuidAsync(string callKitUuid, CallKitEndReason endReason = default);

    /// <summary>Ends an incoming-push CallKit call identified by its SIP call id.</summary>
    Task EndIncomingCallByPushAsync(string sipCallId);

    /// <summary>Updates CallKit's UI to reflect a hold or mute change made outside CallKit (e.g. via the in-call screen).</summary>
    Task UpdateCallAsync(string callId, bool? onHold, bool? muted);

    /// <summary>Refreshes the caller's display name / number on an active CallKit call.</summary>
    Task UpdateCallerInfoAsync(string callId, string displayName, string? phoneNumber = null);

    /// <summary>Raised when the user taps Answer in CallKit.</summary>
    event EventHandler<string>? CallAnswered;

    /// <summary>Raised when the user ends the call from CallKit UI.</summary>
    event EventHandler<string>? CallEnded;

    /// <summary>Raised when the user toggles hold from CallKit UI.</summary>
    event EventHandler<string>? CallHeld;

    /// <summary>Raised when the user un-holds from CallKit UI.</summary>
    event EventHandler<string>? CallUnheld;

    /// <summary>Raised when the user toggles mute from CallKit UI.</summary>
    event EventHandler<string>? CallMuted;

    /// <summary>Raised when the user un-mutes from CallKit UI.</summary>
    event EventHandler<string>? CallUnmuted;

    /// <summary>Raised when the user sends DTMF from the CallKit in-call UI keypad — call id plus the digit string.</summary>
    event EventHandler<(string callId, string digit)>? DtmfReceived;

    /// <summary>
    /// Raised when iOS/CallKit requests an outgoing call.
    /// </summary>
    event EventHandler<CallKitOutgoingCallEventArgs>? OutgoingCallRequested;

    // ---------------------------------------------------------------
    // Outgoing-call requests surfaced by the system.
    // ---------------------------------------------------------------

    /// <summary>
    /// Pops the pending outgoing-call request, or returns <c>null</c>
    /// if nothing is queued.
    /// </summary>
    CallKitOutgoingCallEventArgs? GetAndClearPendingOutgoingCall();

    // ---------------------------------------------------------------
    // App-initiated outgoing calls.
    // ---------------------------------------------------------------

    /// <summary>
    /// App-initiated outgoing call: registers with CallKit and returns the new
    /// CallKit UUID.
    /// </summary>
    Task<string> StartOutgoingCallAsync(string toNumber, string? displayName = null);

    /// <summary>
    /// Associates a CallKit UUID (from <c>StartOutgoingCallAsync</c>) with our
    /// internal call id.
    /// </summary>
    void RegisterOutgoingCall(string callKitUuid, string internalCallId);

    /// <summary>
    /// Tells CallKit the outgoing call failed to connect.
    /// </summary>
    Task ReportCallFailedAsync(string callKitUuid);

    /// <summary>
    /// Tells CallKit an INCOMING call has been answered by the user.
    /// </summary>
    Task ReportCallAnsweredAsync(string callId);

    /// <summary>
    /// Tells CallKit an INCOMING call has been answered, looked up by CallKit UUID.
    /// </summary>
    Task ReportCallAnsweredByUuidAsync(string callKitUuid);

    /// <summary>
    /// Tells CallKit an OUTGOING call is now connected, looked up by CallKit UUID.
    /// </summary>
    Task ReportConnectedOutgoingCallByUuidAsync(string callKitUuid);

    // ---------------------------------------------------------------
    // Dedup guard for incoming pushes
    // ---------------------------------------------------------------

    /// <summary>
    /// Returns <c>true</c> when CallKit has already ended <paramref name="callId"/>.
    /// </summary>
    bool WasCallEndedViaCallKit(string callId);

    /// <summary>
    /// Checks whether an incoming SIP call has already been accepted via CallKit
    /// and, if so, reports it as answered elsewhere.
    /// </summary>
    /// <param name="sipCallId">
    /// The SIP call ID from the VoIP push payload.
    /// Pass <c>null</c> or empty if unknown.
    /// </param>
    /// <returns>
    /// <c>true</c> if the call was reported as answered elsewhere; <c>false</c> if the call should
    /// continue through normal processing.
    /// </returns>
    bool TryReportPushAsAnsweredElsewhere(string? sipCallId);
}
