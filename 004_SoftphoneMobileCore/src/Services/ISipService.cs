using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using DataModels.Enums;
using Softphone.Mobile.Core.Models.SIP;
using Softphone.Shared.Models;
using NetworkType = DataModels.Enums.NetworkType;

namespace Softphone.Mobile.Core.Services
{
    /// <summary>
    /// Abstraction over the low-level SIP stack. Higher-level orchestration consumes only this
    /// interface so the SDK can be swapped without rippling through the UI or push layer.
    /// </summary>
    public interface ISipService
    {
        /// <summary>True once <see cref="InitializeAsync"/> has returned successfully and the SIP stack is ready to dial or accept calls.</summary>
        bool IsInitialized { get; }

        /// <summary>True when the device reports a usable network.</summary>
        bool IsNetworkAvailable { get; }

        /// <summary>Starts the SIP stack, registers every enabled account with its registrar, and wires SDK event handlers.</summary>
        Task<bool> InitializeAsync();

        /// <summary>Unregisters all accounts and releases the SIP stack — typically called once when the app is going away.</summary>
        Task ShutdownAsync();

        /// <summary>Re-evaluates registration state after the device switches cellular/Wi‑Fi/VPN.</summary>
        Task HandleNetworkChangeAsync(NetworkType networkType);

        /// <summary>Places an outgoing call to <paramref name="number"/>, optionally pinning to a specific SIP account.</summary>
        Task<string> MakeCallAsync(string number, Guid? accountId = null, bool videoCall = false);

        /// <summary>Answers a ringing call by its SDK-side CallId.</summary>
        Task<bool> AnswerCallAsync(Guid callId);

        /// <summary>Rejects / declines an incoming ringing call without ever answering.</summary>
        Task<bool> RejectCallAsync(Guid callId);

        /// <summary>Ends an active call with the remote party.</summary>
        Task<bool> HangupCallAsync(Guid callId);

        /// <summary>Puts an active call on hold.</summary>
        Task<bool> HoldCallAsync(Guid callId);

        /// <summary>Resumes a held call.</summary>
        Task<bool> UnholdCallAsync(Guid callId);

        /// <summary>Mutes outgoing audio for a call at the SDK level.</summary>
        Task<bool> MuteCallAsync(Guid callId);

        /// <summary>Restores outgoing audio for a previously muted call.</summary>
        Task<bool> UnmuteCallAsync(Guid callId);

        /// <summary>Transfers a call to <paramref name="transferTarget"/>.</summary>
        Task<bool> TransferCallAsync(Guid callId, string transferTarget);

        /// <summary>Sends a single DTMF tone (0–9, *, #, A–D) on a call.</summary>
        Task<bool> SendDtmfAsync(Guid callId, string digit);

        /// <summary>Switches the audio output route (speaker / handset / Bluetooth) for a call.</summary>
        Task<bool> SetAudioRouteAsync(Guid callId, AudioRoute route);

        /// <summary>Snapshot of every call the SDK currently tracks.</summary>
        Task<List<SipCall>> GetActiveCallsAsync();

        /// <summary>Looks up the latest SDK-side state for a single call by id.</summary>
        Task<SipCall> GetCallAsync(Guid callId);

        /// <summary>Returns the number of distinct calls currently held by the SDK.</summary>
        Task<int> GetActiveCallCountAsync();

        /// <summary>True if at least one registered account is ready to place an outgoing call (or, when <paramref name="accountId"/> is set, that specific one).</summary>
        bool CanMakeCall(Guid? accountId = null);

        /// <summary>Toggles the device speakerphone.</summary>
        Task<bool> SetSpeakerEnabledAsync(bool enabled);

        /// <summary>Mutes the local microphone globally for the active audio session. Use <see cref="MuteCallAsync"/> for per-call mute.</summary>
        Task<bool> SetMicrophoneMutedAsync(bool muted);

        /// <summary>Lists every audio route the device can currently switch to — populates the route picker UI.</summary>
        Task<List<AudioRoute>> GetAvailableAudioRoutesAsync();

        /// <summary>The route currently in use.</summary>
        Task<AudioRoute> GetCurrentAudioRouteAsync();

        /// <summary>Forces every registered account to refresh its registration with its server.</summary>
        Task RefreshAllRegistrationsAsync();

        /// <summary>Handles a dropped registration for one account.</summary>
        Task HandleRegistrationLossAsync(Guid accountId);

        /// <summary>Probes network connectivity and returns true when it is usable.</summary>
        Task<bool> TestNetworkConnectivityAsync();

        /// <summary>Returns the audio codecs the SDK supports — used to populate the codec preference UI.</summary>
        Task<List<AudioCodec>> GetSupportedCodecsAsync();

        /// <summary>Sets the SDK-wide codec priority list — first entry is the most preferred.</summary>
        Task<bool> SetPreferredCodecsAsync(List<AudioCodec> codecs);

        /// <summary>Snapshot of media metrics for an active call.</summary>
        Task<SipCallMetrics> GetCallMetricsAsync(Guid callId);

        /// <summary>Raised when a new incoming call rings.</summary>
        event EventHandler<SipCallEventArgs> IncomingCall;

        /// <summary>Raised on any transition of a call's state.</summary>
        event EventHandler<SipCallEventArgs> CallStateChanged;

        /// <summary>Raised with refreshed metrics while a call is active.</summary>
        event EventHandler<SipCallEventArgs> CallMetricsUpdated;

        /// <summary>Raised when a registrar's registration state changes.</summary>
        event EventHandler<SipRegistrationEventArgs> RegistrationChanged;

        /// <summary>Raised when the server notifies a new voicemail message is waiting on the user's mailbox.</summary>
        event EventHandler<Models.Call.VoicemailMessage> NewVoicemail;

        /// <summary>Raised on any network status change.</summary>
        event EventHandler<NetworkEventArgs> NetworkStatusChanged;

        /// <summary>Raised when the audio output route changes (e.g. user plugs in headphones).</summary>
        event EventHandler<AudioRouteEventArgs> AudioRouteChanged;
    }

    /// <summary>
    /// Kinds of actionable notifications the app shows to the user.
    /// </summary>
    public enum NotificationType
    {
        /// <summary>A ringing inbound call.</summary>
        IncomingCall,

        /// <summary>A new voicemail message arrived.</summary>
        Voicemail,

        /// <summary>An inbound call that the user never answered.</summary>
        MissedCall
    }
}
