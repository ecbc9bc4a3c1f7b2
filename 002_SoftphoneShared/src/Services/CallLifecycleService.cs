using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using DataModels.ApiModels.SoftPhone;
using Microsoft.Extensions.Logging;
using Microsoft.Maui.ApplicationModel;
using Softphone.Shared.Models;
using Softphone.Shared.Services.Interfaces;
using Softphone.Shared.Services.OperatorConsole;
using Softphone.Shared.ViewModels;
using CallViewModel = Softphone.Shared.ViewModels.CallViewModel;

namespace Softphone.Shared.Services;

/// <summary>
/// Service that handles call lifecycle orchestration and state management.
/// Platform-specific call session handling is delegated through an optional platform call presenter.
/// </summary>
public class CallLifecycleService : IDisposable
{
    /// <summary>
    /// Stored state for an in-progress attended transfer ("consult and transfer"):
    /// the held original call, the consultation call, and enough metadata
    /// to show the original call while it is on hold.
    /// </summary>
    private sealed record AttendedTransferContext(
        string OriginalCallId,
        string ConsultationCallId,
        string OriginalCallNumber,
        string OriginalCallDisplayName);

    private readonly SipService _sipService;
    private readonly ICallStateService _callStateService;
    private readonly IDbInitializationService? _dbInitializationService;
    private readonly ISipAccountService? _sipAccountService;
    private readonly IAudioService? _audioService;
    private readonly IAudioMuteController? _audioMuteController;
    private readonly IAnalyticsService? _analyticsService;
    private readonly IPlatformCallPresenter? _platformCallPresenter;
    private readonly IMicrophonePermissionService? _microphonePermissionService;
    private readonly IProtectedDataAvailability _protectedData;
    private readonly ILogger<CallLifecycleService>? _logger;

    // Recently ended CallIds. SIP CallAnswered events can arrive AFTER
    // DismissCallUI has fired and the local call context has been removed.
    // Without this guard, those events resurrect the context as a Connected
    // ghost, which shows the active-call UI for a call that is already over.
    // We retain each ended CallId for a few minutes so a stale answer event
    // can be ignored in OnSipCallAnswered.
    private const int RecentlyEndedCallRetentionMinutes = 5;
    private readonly ConcurrentDictionary<string, DateTime> _recentlyEndedCalls = new();

    // Track active calls with metadata
    private readonly ConcurrentDictionary<string, CallContext> _calls = new();
    private readonly object _callLock = new();

    // Map SIP CallId → CallKit UUID
    // CallKit and SIP use different ID formats, so we need this mapping to call endCallKitCallByUUID
    // The UUID is stored when CallKit reports an incoming call and used when ending calls via CallKit
    private readonly ConcurrentDictionary<string, string> _callKitUuids = new();

    // Callback handlers to interact with platform-specific code (iOS CallKit/PushKit).
    // These are optional and remain null on platforms without VoIP-specific handlers.
    private Func<string, string, string, Task<string?>>? _reportIncomingCallHandler; // callId, remoteParty, displayName -> returns CallKit UUID
    private Func<string, CallKitEndReason, Task>? _endCallKitByUuidHandler;
    // Returns true when CallKit already ended the call.
    // Used to skip a redundant endCallKitByUuid call for a call CallKit no longer knows.
    private Func<string, bool>? _wasCallEndedViaCallKitHandler;

    // Clean up stale CallKit UUID mappings every 60 seconds
    // Prevents unbounded memory growth if CallKit or SIP fails to clean up properly
    private const int CallKitUuidCleanupIntervalMs = 60000;
    private const int CallKitUuidMaxAgeMinutes = 60; // Keep UUIDs for max 1 hour (covers longest possible call)
    private Timer? _cleanupTimer;

    // Handler used to dismiss the platform incoming-call UI of a push-backed call
    // whose SIP INVITE never arrived.
    private Func<string, Task>? _phantomCallCancelHandler;
    private const int PhantomCallInviteTimeoutSeconds = 10;

    // Time each CallKit UUID mapping was stored, used by the periodic cleanup
    private readonly ConcurrentDictionary<string, DateTime> _callKitUuidTimestamps = new();

    // Source of truth for incoming call state.
    // Tracks the platform-owned object for a VoIP push before SIP INVITE arrives.
    // Key: CallId (sipCallId from VoIP push)
    // Value: timestamp when added
    private readonly Dictionary<string, DateTime> _pendingVoipCalls = new();

    // Tracks call IDs the user declined before the SIP INVITE has arrived.
    // Set by RejectCallAsync()/EndCallAsync() when the call is not yet in _sipService (e.g. user tapped
    // Decline on the CallKit incoming UI as soon as VoIP push arrived, but SIP INVITE still in flight).
    // When OnSipIncomingCall fires for an ID in this set, the call is auto-rejected
    // instead of showing the full-screen incoming call UI.
    private readonly HashSet<string> _preDeclinedCalls = new();

    // Tracks call IDs the user accepted (via platform incoming UI) before the SIP INVITE has arrived.
    // Set by AnswerCallAsync() when the call is not yet in _sipService — same scenario as
    // _preDeclinedCalls but for pressing Answer early.
    // When OnSipIncomingCall fires for an ID in this set, AnswerCallAsync is called automatically
    // and the full-screen incoming call UI is suppressed.
    private readonly HashSet<string> _preAcceptedCalls = new();

    // Lock for thread-safe access to pending calls and timestamps
    private readonly object _voipLock = new();

    // Android push integration:
    // Native platform code shows the incoming-call UI immediately. We track those call IDs
    // here so CallLifecycleService skips its own CallKit path when the INVITE finally arrives.
    //
    // Lock discipline: these collections MUST be accessed only while holding _voipLock.
    // They are read/written from multiple threads (e.g. push handler thread + SIP event
    // callback thread). _callLock and _voipLock are intentionally separate; never acquire
    // them in nested order.
    private readonly HashSet<string> _pendingAndroidPushCalls = new();

    // Stores platform-side answer/reject intents for push-backed calls before SIP INVITE arrives.
    // If the platform reports an action before OnSipIncomingCall runs, we replay it once the
    // SIP event creates a local call context.
    private readonly Dictionary<string, PendingIncomingPlatformAction> _pendingAndroidActions = new();
    private readonly Dictionary<string, DateTime> _pendingAndroidPushTimestamps = new();

    private enum PendingIncomingPlatformAction
    {
        None,
        Answer,
        Reject,
        End
    }

    /// <summary>
    /// Cached per-call mute state. Mirrors CallViewModel.IsMuted but is preserved
    /// across CallContext re-creations (e.g. if a late OnSipCallAnswered recreates
    /// the context after a prior one was removed). Author of mute state is still
    /// SetMuteAsync via _audioMuteController.
    /// </summary>
    private readonly ConcurrentDictionary<string, bool> _callMuteStates = new();
    private readonly ConcurrentDictionary<string, bool> _callHoldStates = new();
    private readonly ConcurrentDictionary<string, Func<string, bool?, bool?, Task>> _nativeCallStateHandlers = new();

    public event EventHandler<CallViewModel>? ShowIncomingCallUI;
    public event EventHandler<CallViewModel>? ShowActiveCallUI;
    public event EventHandler<string>? DismissCallUI;

    public CallLifecycleService(
        SipService sipService,
        ICallStateService callStateService,
        IDbInitializationService? dbInitializationService = null,
        ISipAccountService? sipAccountService = null,
        IAudioService? audioService = null,
        IAudioMuteController? audioMuteController = null,
        IAnalyticsService? analyticsService = null,
        IPlatformCallPresenter? platformCallPresenter = null,
        IMicrophonePermissionService? microphonePermissionService = null,
        ILogger<CallLifecycleService>? logger = null,
        IProtectedDataAvailability? protectedData = null)
    {
        _sipService = sipService;
        _callStateService = callStateService;
        _dbInitializationService = dbInitializationService;
        _sipAccountService = sipAccountService;
        _audioService = audioService;
        _audioMuteController = audioMuteController;
        _analyticsService = analyticsService;
        _platformCallPresenter = platformCallPresenter;
        _microphonePermissionService = microphonePermissionService;
        _logger = logger;
        _protectedData = protectedData ?? new AlwaysAvailableProtectedData();

        // Subscribe to SIP service events
        _sipService.IncomingCall += OnSipIncomingCall;
        _sipService.CallStarted += OnSipCallStarted;
        _sipService.CallAnswered += OnSipCallAnswered;
        _sipService.CallEnded += OnSipCallEnded;
        _sipService.CallFailed += OnSipCallFailed;
        _sipService.RegistrationStateChangedEvent += OnSipRegistrationStateChanged;

        // Start periodic cleanup of stale CallKit UUID mappings
        _cleanupTimer = new Timer(CleanupStaleCallKitUuids, null, CallKitUuidCleanupIntervalMs, CallKitUuidCleanupIntervalMs);

        _logger?.LogInformation("[CallLifecycle] Service initialized - subscribed to SIP events, cleanup timer started");
    }
    
    /// <summary>
    /// Returns the ViewModels of every call this lifecycle currently owns
    /// that are not terminating. Used when the UI is reconstructing
    /// itself (back from background) and needs to find a call that
    /// belongs to the service but isn't currently shown.
    /// </summary>
    public IReadOnlyList<CallViewModel> GetActiveCallSnapshots()
    {
        var snapshots = new List<CallViewModel>();
        foreach (var kvp in _calls)
        {
            var ctx = kvp.Value;
            // Contexts marked IsEnding or IsProcessingEnd are excluded, so a UI being rebuilt does
            // not reattach to a call that is being torn down.
            if (ctx != null && !ctx.IsEnding && !ctx.IsProcessingEnd && ctx.ViewModel != null)
                snapshots.Add(ctx.ViewModel);
        }
        return snapshots;
    }

        /// <summary>
        /// True when there is at least one incoming call announced by a VoIP push
        /// whose SIP INVITE hasn't arrived yet.
        /// </summary>
        public bool HasPendingIncomingCalls
        {
            get
            {
                lock (_voipLock)
                {
                    // This counts only iOS VoIP push entries; Android push-backed calls live in
                    // _pendingAndroidPushCalls and are not included.
                    return _pendingVoipCalls.Count > 0;
                }
            }
        }

    /// <summary>
    /// Make an outbound call with optional CallKit UUID (iOS passes this for VoIP push calls)
    /// </summary>
    public async Task<string?> MakeCallAsync(string destination, Guid? accountId = null, string? existingCallKitUuid = null)
    {
        try
        {
            _logger?.LogInformation(
                "[CallLifecycle] MakeCall command - destination: {Destination}, accountId: {AccountId}, existingCallKitUuid: {CallKitUuid}",
                destination,
                accountId?.ToString() ?? "default",
                existingCallKitUuid ?? "(none)");

            // Call microphone permission service first (from shared implementation)
            if (_microphonePermissionService != null)
            {
                var permissionGranted = await _microphonePermissionService.EnsureGrantedAsync();
                if (!permissionGranted)
                {
                    _logger?.LogError("[CallLifecycle] Microphone permission not granted via platform service - cannot make call");
                    return null;
                }
            }

            // Check if audio devices are available before starting a call
            if (_audioService != null)
            {
                var devices = _audioService.GetAvailableDevices();
                // Only input devices are counted. A device with speakers but no microphone still
                // blocks the call with a user-facing message.
                var inputDevices = devices.Where(d => d.Direction == AudioDeviceDirection.Input).ToList();
                if (!inputDevices.Any())
                {
                    _logger?.LogWarning("[CallLifecycle] No audio input devices available - blocking outbound call");
                    throw new InvalidOperationException("No microphone detected.\n\nPlease connect a microphone or audio input device and try again.");
                }
            }

            // Local time is used here, matching the answer and end times taken with DateTime.Now
            // elsewhere. The duration is then a difference between two local times.
            var startTime = DateTime.Now;
            _logger?.LogInformation("[CallLifecycle] Outbound call started at {StartTime}", startTime);

            // Resolve account info for analytics and early UI state.
            Guid? resolvedAccountId;
            string? resolvedAccountName;
            if (accountId.HasValue)
            {
                var resolvedAccount = _sipService.RegisteredAccounts.FirstOrDefault(a => a.Id == accountId.Value);
                resolvedAccountId = resolvedAccount?.Id;
                resolvedAccountName = resolvedAccount?.AccountName;
            }
            else
            {
                var currentAccount = _sipService.CurrentAccount;
                resolvedAccountId = currentAccount?.Id;
                resolvedAccountName = currentAccount?.AccountName;
            }

            string? preCallId = null;
            if (_platformCallPresenter != null)
            {
                // The presenter session key is the CallKit UUID when one was passed, otherwise the
                // dialled destination. It is never the SIP call ID, because that does not exist
                // until MakeCallAsync returns, so OnSipCallEnded without a context also stops a
                // session keyed by RemoteParty.
                preCallId = existingCallKitUuid ?? destination;
                await _platformCallPresenter.StartCallSessionAsync(preCallId, resolvedAccountName ?? destination, destination, false);
            }

            string? callId;
            try
            {
                callId = await _sipService.MakeCallAsync(destination, accountId, existingCallKitUuid);
            }
            catch
            {
                if (preCallId != null && _platformCallPresenter != null)
                {
                    try
                    {
                        await _platformCallPresenter.StopCallSessionAsync(preCallId);
                    }
                    catch (Exception stopEx)
                    {
                        _logger?.LogWarning(stopEx, "[CallLifecycle] Failed to stop FGS after MakeCall threw for {PreCallId}", preCallId);
                    }
                }
                throw;
            }

            // A null call ID means nothing was placed and the caller gets null back. The same
            // cleanup applies as for a throw, but nothing is rethrown.
            if (callId == null && preCallId != null && _platformCallPresenter != null)
            {
                _logger?.LogInformation(
                    "[CallLifecycle] SIP MakeCall returned null - stopping foreground service for {PreCallId}",
                    preCallId);
                try
                {
                    await _platformCallPresenter.StopCallSessionAsync(preCallId);
                }
                catch (Exception stopEx)
                {
                    _logger?.LogWarning(stopEx, "[CallLifecycle] Failed to stop FGS after null MakeCall for {PreCallId}", preCallId);
                }
            }

            if (callId != null)
            {
                _logger?.LogInformation("[CallLifecycle] Call initiated - CallId: {CallId}", callId);
                _ = TrackCallEventAsync(
                    "call_outbound_requested",
                    callId,
                    direction: "outbound",
                    remoteParty: destination);

                CallViewModel callViewModel;
                lock (_callLock)
                {
                    callViewModel = new CallViewModel(
                        callId,
                        destination,
                        CallDirection.Outbound,
                        remoteDisplayName: destination,
                        accountName: resolvedAccountName);
                    // Mute and hold values saved earlier for this ID are reapplied. A brand-new
                    // outbound ID normally has none.
                    ApplyTrackedCallState(callViewModel);

                    var context = new CallContext
                    {
                        ViewModel = callViewModel,
                        StartTime = startTime,
                        AnswerTime = null,
                        AccountId = resolvedAccountId,
                        AccountName = resolvedAccountName
                    };

                    // The context is stored before ShowActiveCallUI fires, so a UI handler that
                    // calls back into this service already finds the call.
                    _calls[callId] = context;
                }

                // Trigger UI update - show as Calling state (connecting)
                _logger?.LogInformation("[CallLifecycle] Firing ShowActiveCallUI event for outbound call (Calling state)");
                ShowActiveCallUI?.Invoke(this, callViewModel);
            }

            return callId;
        }
        catch (Exception ex)
        {
            _logger?.LogError(ex, "[CallLifecycle] Error making call to {Destination}", destination);
            throw;
        }
    }

    /// <summary>
    /// Answer an incoming call
    /// </summary>
    public async Task<bool> AnswerCallAsync(string callId)
    {
        try
        {
            _logger?.LogInformation("[CallLifecycle] AnswerCall command - CallId: {CallId}", callId);

            // Call microphone permission service first (from shared implementation)
            if (_microphonePermissionService != null)
            {
                var permissionGranted = await _microphonePermissionService.EnsureGrantedAsync();
                if (!permissionGranted)
                {
                    _logger?.LogError("[CallLifecycle] Microphone permission denied via platform service - cannot answer call {CallId}, rejecting", callId);
                    try
                    {
                        await _sipService.RejectCallAsync(callId);
                    }
                    catch (Exception ex)
                    {
                        _logger?.LogWarning(ex, "[CallLifecycle] Failed to reject call {CallId} after mic denial", callId);
                    }
                    return false;
                }
            }

            // Guard: don't answer a call that is already being ended by another path.
            _calls.TryGetValue(callId, out var ctx);
            // The context snapshot is taken outside the lock and only IsEnding is read under it.
            // An EndCallAsync that started earlier makes this return false, so a hangup is not
            // followed by an answer.
            lock (_callLock) { if (ctx?.IsEnding == true) {
                _logger?.LogWarning("[CallLifecycle] AnswerCall rejected - call {CallId} is already being ended", callId); return false; } }

            // Guard: if the SIP INVITE hasn't arrived yet (push wake), the SIP call will be absent.
            //   1. VoIP push call is still in _pendingVoipCalls → the INVITE simply hasn't
            //      arrived yet. Queue the answer via _preAcceptedCalls; OnSipIncomingCall
            //      will auto-answer when the INVITE lands.
            //   2. The call has truly gone away → return false so we don't emit a
            //      misleading "Call answered" event.
            if (_sipService.GetCall(callId) == null)
            {
                bool queuedForAutoAnswer;
                bool racedAfterLock = false;
                // The second GetCall check under _voipLock closes the gap with OnSipIncomingCall,
                // which consumes _preAcceptedCalls under the same lock. Without it, an INVITE
                // arriving between the two probes could leave a pre-accept that nothing ever
                // reads.
                lock (_voipLock)
                {
                    // Re-check the active SIP call under _voipLock — the INVITE
                    // may have arrived after our first GetCall probe.
                    if (_sipService.GetCall(callId) != null)
                    {
                        queuedForAutoAnswer = false;
                        racedAfterLock = true;
                    }
                    else if (_pendingVoipCalls.ContainsKey(callId))
                    {
                        // Removing any pre-decline keeps the two sets exclusive, so the last user
                        // choice wins when the INVITE arrives.
                        _preDeclinedCalls.Remove(callId);
                        _preAcceptedCalls.Add(callId);
                        queuedForAutoAnswer = true;
                    }
                    else
                    {
                        queuedForAutoAnswer = false;
                    }
                }
                if (queuedForAutoAnswer)
                {
                    _logger?.LogInformation(
                        "[CallLifecycle] AnswerCall queued for {CallId} — SIP INVITE has not arrived yet; will auto-answer on arrival",
                        callId);
                    _ = TrackCallEventAsync("call_answer_queued", callId, source: "app");
                    // Returning true here means "answer queued", not "answered". The real SIP
                    // answer happens inside OnSipIncomingCall.
                    return true;
                }
                else if (!racedAfterLock)
                {
                    _logger?.LogWarning("[CallLifecycle] AnswerCall rejected - SIP call {CallId} no longer exists", callId);
                    return false;
                }

                _logger?.LogInformation(
                    "[CallLifecycle] SIP INVITE raced in during AnswerCall for {CallId} - proceeding with answer",
                    callId);

                // Re-snapshot ctx now that the SIP call exists.
                _calls.TryGetValue(callId, out ctx);
            }

            // Start native voice session tracking before answering (platform specific)
            if (_platformCallPresenter != null)
            {
                // The presenter session is started before the SIP answer so the platform already
                // holds a call session when audio begins.
                var answerDisplayName = ctx?.ViewModel?.DisplayName ?? ctx?.ViewModel?.Number ?? callId;
                var answerNumber = ctx?.ViewModel?.Number ?? string.Empty;
                await _platformCallPresenter.StartCallSessionAsync(callId, answerDisplayName, answerNumber, isIncoming: true);
            }

            bool success = await _sipService.AnswerCallAsync(callId);

            if (success)
            {
                _logger?.LogInformation("[CallLifecycle] Call answered - CallId: {CallId}", callId);
                _ = TrackCallEventAsync("call_answer_requested", callId, source: "app");
            }

            return success;
        }
        catch (Exception ex)
        {
            _logger?.LogError(ex, "[CallLifecycle] Error answering call {CallId}", callId);
            throw;
        }
    }
    
    /// <summary>
    /// Reject an incoming call
    /// </summary>
    public async Task<bool> RejectCallAsync(string callId)
    {
        try
        {
            _logger?.LogInformation("[CallLifecycle] RejectCall command - CallId: {CallId}", callId);

            bool success = await _sipService.RejectCallAsync(callId);

            if (success)
            {
                _logger?.LogInformation("[CallLifecycle] Call rejected - CallId: {CallId}", callId);
                _ = TrackCallEventAsync("call_reject_requested", callId, source: "app");
            }
            else if (_sipService.GetCall(callId) == null)
            {
                _logger?.LogWarning("[CallLifecycle] RejectCall fallback cleanup - SIP call {CallId} no longer exists", callId);

                // When the SIP call is gone but a push entry is still waiting, the decline is
                // remembered so the INVITE is rejected with no UI when it arrives. The method then
                // reports success, because from the user's side the call is dismissed.
                lock (_voipLock)
                {
                    if (_pendingVoipCalls.ContainsKey(callId))
                    {
                        _preDeclinedCalls.Add(callId);
                        _preAcceptedCalls.Remove(callId);
                        _logger?.LogInformation("[CallLifecycle] Pre-declined call {CallId} via RejectCall - will auto-reject when INVITE arrives", callId);
                    }
                }

                // The "RejectFallback" reason is only used in logs. notifyCallKit is true, so any
                // tracked CallKit entry is ended here.
                await CleanupCallStateAsync(callId, "RejectFallback", notifyCallKit: true);
                return true;
            }

            return success;
        }
        catch (Exception ex)
        {
            _logger?.LogError(ex, "[CallLifecycle] Error rejecting call {CallId}", callId);
            throw;
        }
    }
    
    /// <summary>
    /// End an active call with optional source tracking (for CallKit integration)
    /// </summary>
    /// <param name="callId">The call ID to end</param>
    /// <param name="source">Source of the end request (default: "App", use "CallKit" when from CallKit delegate)</param>
    public async Task<bool> EndCallAsync(string callId, string source = "App")
    {
        try
        {
            _logger?.LogInformation("[CallLifecycle] EndCall command - CallId: {CallId}, Source: {Source}", callId, source);

            // Mark as ending to prevent duplicate processing
            if (_calls.TryGetValue(callId, out var updateCtx))
            {
                lock (_callLock)
                {
                    updateCtx.IsEnding = true;
                }
            }

            bool success = await _sipService.HangupCallAsync(callId);

            if (success)
            {
                _logger?.LogInformation("[CallLifecycle] Call hangup sent - CallId: {CallId}", callId);
                _ = TrackCallEventAsync(
                    "call_end_requested",
                    callId,
                    source: source);

                // Only tell CallKit to end the call when the end didn't already originate there.
                var notifyCallKit = !string.Equals(source, "CallKit", StringComparison.OrdinalIgnoreCase);

                await CleanupCallStateAsync(callId, source, notifyCallKit);
            }
            else if (_sipService.GetCall(callId) == null)
            {
                var notifyCallKit = !string.Equals(source, "CallKit", StringComparison.OrdinalIgnoreCase);

                _logger?.LogWarning("[CallLifecycle] EndCall fallback cleanup - SIP call {CallId} no longer exists (Source: {Source})", callId, source);

                lock (_voipLock)
                {
                    if (_pendingVoipCalls.ContainsKey(callId))
                    {
                        _preDeclinedCalls.Add(callId);
                        _preAcceptedCalls.Remove(callId);
                        _logger?.LogInformation("[CallLifecycle] Pre-declined call {CallId} - will auto-reject when INVITE arrives", callId);
                    }
                }

                // The reason passed down becomes, for example, "AppFallback" or "CallKitFallback".
                // It appears in logs only.
                await CleanupCallStateAsync(callId, $"{source}Fallback", notifyCallKit);

                return true;
            }

            return success;
        }
        catch (Exception ex)
        {
            _logger?.LogError(ex, "[CallLifecycle] Error ending call {CallId}", callId);
            throw;
        }
    }

    /// <summary>
    /// The order matters. Push entries, mute and hold state are dropped and the ID is marked as
    /// recently ended before any await, so a CallAnswered event arriving during the awaits below is
    /// already ignored.
    /// </summary>
    private async Task CleanupCallStateAsync(string callId, string reason, bool notifyCallKit)
    {
        RemovePendingVoipCall(callId);
        MarkCallRecentlyEnded(callId);

        if (notifyCallKit)
        {
            await TryEndTrackedCallKitCallAsync(callId, reason);
        }

        // DismissCallUI and the presenter stop run only when this call removed the context. If
        // OnSipCallEnded already removed it, the UI is not dismissed twice.
        var callWasTracked = _calls.TryRemove(callId, out _);
        if (callWasTracked)
        {
            _logger?.LogInformation(
                "[CallLifecycle] Dismissing call UI via cleanup path - CallId: {CallId}, Reason: {Reason}",
                callId,
                reason);
            DismissCallUI?.Invoke(this, callId);
        }
        if (callWasTracked && _platformCallPresenter != null)
        {
            try
            {
                await _platformCallPresenter.StopCallSessionAsync(callId);
            }
            catch (Exception presenterEx)
            {
                _logger?.LogWarning(presenterEx, "[CallLifecycle] Platform presenter failed on cleanup for {CallId}", callId);
            }
        }
    }

    private async Task TryEndTrackedCallKitCallAsync(
        string callId,
        string reason,
        CallKitEndReason endReason = CallKitEndReason.RemoteEnded)
    {
        // TryRemove takes the UUID out of the map, so each CallKit entry is ended at most once
        // however many end paths run.
        if (!_callKitUuids.TryRemove(callId, out var uuid))
        {
            _logger?.LogDebug(
                "[CallLifecycle] No tracked CallKit UUID to end for {CallId} during {Reason}",
                callId,
                reason);
            return;
        }

        _callKitUuidTimestamps.TryRemove(callId, out _);

        // When CallKit reports it already ended the call, the UUID has still been removed above,
        // so no later path tries again.
        if (_wasCallEndedViaCallKitHandler?.Invoke(callId) == true)
        {
            _logger?.LogInformation(
                "[CallLifecycle] CallKit already ended call {CallId} - skipping duplicate end during {Reason}",
                callId,
                reason);
            return;
        }

        var handler = _endCallKitByUuidHandler;
        if (handler == null)
        {
            _logger?.LogWarning(
                "[CallLifecycle] No CallKit end handler registered while ending {CallId} during {Reason}",
                callId,
                reason);
            return;
        }

        try
        {
            _logger?.LogInformation(
                "[CallLifecycle] Ending tracked CallKit call for {CallId} during {Reason} - UUID: {UUID}, EndReason: {EndReason}",
                callId,
                reason,
                uuid,
                endReason);
            // Failures are only logged. The lifecycle cleanup has already happened and does not
            // depend on CallKit succeeding.
            await handler(uuid, endReason);
        }
        catch (Exception ex)
        {
            _logger?.LogWarning(
                ex,
                "[CallLifecycle] Failed to end tracked CallKit call for {CallId} during {Reason}",
                callId,
                reason);
        }
    }

    /// <summary>
    /// The sweep runs on every ended call, so the map holds roughly the calls of the last 5
    /// minutes. Example: an entry stamped 10:00 UTC is removed by the first call that ends after
    /// 10:05.
    /// </summary>
    private void MarkCallRecentlyEnded(string callId)
    {
        var now = DateTime.UtcNow;
        _recentlyEndedCalls[callId] = now;

        // Garbage-collect any entries older than the retention window so the
        // dictionary doesn't grow unbounded across long sessions.
        foreach (var kvp in _recentlyEndedCalls)
        {
            if (now - kvp.Value > TimeSpan.FromMinutes(RecentlyEndedCallRetentionMinutes))
            {
                _recentlyEndedCalls.TryRemove(kvp.Key, out _);
            }
        }
    }

    /// <summary>
    /// Mute and hold caches are cleared here too, so a later call that reuses an ID starts unmuted
    /// and off hold.
    /// </summary>
    private void RemovePendingVoipCall(string callId)
    {
        lock (_voipLock)
        {
            _pendingVoipCalls.Remove(callId);
            // Also remove from Android push tracking to prevent stale entries
            // if the call ends without a SIP INVITE arriving.
            _pendingAndroidPushCalls.Remove(callId);
            _pendingAndroidActions.Remove(callId);
            _pendingAndroidPushTimestamps.Remove(callId);
        }
        // Mute and hold state are scoped to the individual call.
        _callMuteStates.TryRemove(callId, out _);
        _callHoldStates.TryRemove(callId, out _);
    }

    /// <summary>
    /// Track a call ID received via an Android push notification.
    /// Called synchronously from the platform push handler, so this method does not await anything.
    /// CallLifecycleService will skip its own CallKit steps when it sees this call ID.
    /// </summary>
    public void TrackAndroidPushCall(string callId)
    {
        // This must finish before the native UI can send Answer or Reject.
        // HandlePlatformAnswerAsync and TryDismissPhantomImmediately only queue actions for IDs
        // already in this set.
        lock (_voipLock)
        {
            _pendingAndroidPushCalls.Add(callId);
            _pendingAndroidPushTimestamps[callId] = DateTime.UtcNow;
        }
        _logger?.LogInformation("[CallLifecycle] Tracking Android push-backed incoming call {CallId} (synchronous)", callId);
    }

    /// <summary>
    /// Handle a platform incoming push event.
    /// Ensures the correct SIP account is registered so the SIP INVITE for the
    /// pushed call can arrive.
    /// </summary>
    public async Task HandleAndroidIncomingPushAsync(string callId, Guid? accountId = null, string? toUser = null, string? toDomain = null)
    {
        try
        {
            _ = TrackCallEventAsync(
                "android_incoming_push_received",
                callId,
                direction: "inbound",
                remoteParty: null,
                source: "fcm",
                extra: new Dictionary<string, object?>
                {
                    ["push_to_user"] = toUser,
                    ["push_to_domain"] = toDomain,
                    ["push_account_id"] = accountId
                });

            var account = await ResolveIncomingPushAccountAsync(accountId, toUser, toDomain);

            if (account == null)
            {
                _logger?.LogWarning("[CallLifecycle] No SIP account resolved for Android push call {CallId}", callId);
                return;
            }

            var registeredAccounts = _sipService.RegisteredAccounts;
            var isRegistered = registeredAccounts.Any(a => a.Id == account.Id);

            if (!isRegistered)
            {
                _logger?.LogInformation("[CallLifecycle] Registering account {AccountName} for Android push call {CallId}",
                    account.AccountName, callId);
                // After a fresh registration the method returns without forcing a refresh, because
                // a new registration is what lets the pending INVITE be delivered.
                await _sipService.RegisterAccountAsync(account);
                return;
            }

            // Skip the forced refresh if there's already a call in flight for
            // this account.
            if (_sipService.HasActiveCallsForAccount(account.Id))
            {
                _logger?.LogInformation(
                    "[CallLifecycle] Skipping force re-register for {AccountName} — active call already in flight (push CallId: {CallId})",
                    account.AccountName, callId);
                return;
            }

            var refreshed = await _sipService.ForceReRegisterAccountAsync(account.Id);

            if (!refreshed)
            {
                // If the refresh fails, a full registration is the second attempt. Its exceptions
                // are caught below and only logged.
                _logger?.LogWarning("[CallLifecycle] Force re-register failed for Android push call {CallId}, retrying full registration",
                    callId);
                await _sipService.RegisterAccountAsync(account);
            }
        }
        catch (Exception ex)
        {
            _logger?.LogError(ex, "[CallLifecycle] Error handling Android incoming push for {CallId}", callId);
        }
    }

    public async Task<bool> HandlePlatformAnswerAsync(string callId, string source)
    {
        // When the SIP call already exists, the platform answer goes straight to the normal answer
        // path.
        if (_sipService.GetCall(callId) != null)
        {
            return await AnswerCallAsync(callId);
        }

        lock (_voipLock)
        {
            // For a push-backed call without an INVITE, the answer is stored and replayed by
            // OnSipIncomingCall. A later Reject or End for the same ID overwrites it, so only the
            // last intent is replayed.
            if (_pendingAndroidPushCalls.Contains(callId))
            {
                _pendingAndroidActions[callId] = PendingIncomingPlatformAction.Answer;
                _logger?.LogInformation("[CallLifecycle] Queued pending answer for push-backed call {CallId} from {Source}", callId, source);
                return true;
            }
        }

        // This is neither a SIP call nor an Android push call, so the request falls through to
        // AnswerCallAsync. That method can still queue the answer for an iOS VoIP push or return
        // false.
        return await AnswerCallAsync(callId);
    }

    /// <summary>
    /// Handle a platform reject when the SIP INVITE hasn't arrived yet.
    /// Dismisses the phantom call instantly rather than waiting for the INVITE.
    /// </summary>
    public async Task<bool> HandlePlatformRejectAsync(string callId, string source)
    {
        if (_sipService.GetCall(callId) != null)
            return await RejectCallAsync(callId);

        // User pressed Decline while we are still waiting for the SIP INVITE to arrive.
        // Dismiss the phantom instantly via the platform handler and record the rejection.
        if (TryDismissPhantomImmediately(callId, PendingIncomingPlatformAction.Reject, source))
            return true;

        // Fallback: callId not in pending push set
        return await RejectCallAsync(callId);
    }

    public async Task<bool> HandlePlatformEndAsync(string callId, string source)
    {
        if (_sipService.GetCall(callId) != null)
            return await EndCallAsync(callId, source);

        // Same phantom-during-ring case for a platform end request.
        if (TryDismissPhantomImmediately(callId, PendingIncomingPlatformAction.End, source))
            return true;

        return await EndCallAsync(callId, source);
    }

    /// <summary>
    /// If <paramref name="callId"/> is a push-backed phantom call, record the requested action
    /// and fire the phantom-cancel handler so the platform call UI is dismissed.
    /// Returns true if the callId was a phantom and we handled it.
    /// </summary>
    private bool TryDismissPhantomImmediately(string callId, PendingIncomingPlatformAction action, string source)
    {
        bool isPushBacked;
        lock (_voipLock)
        {
            // The action is stored under the same lock that OnSipIncomingCall uses to consume it.
            // It is therefore either replayed on INVITE arrival or never seen.
            isPushBacked = _pendingAndroidPushCalls.Contains(callId);
            if (isPushBacked)
                _pendingAndroidActions[callId] = action;
        }

        if (!isPushBacked)
            return false;

        var verb = action == PendingIncomingPlatformAction.End ? "end" : "reject";
        _logger?.LogInformation(
            "[CallLifecycle] User requested {Verb} for push-backed call {CallId} from {Source} — dismissing phantom immediately",
            verb, callId, source);

        var handler = _phantomCallCancelHandler;
        if (handler != null)
        {
            // The platform dismissal runs off the caller's thread, and its failure is only logged.
            // The method returns true even if the platform UI stays up.
            _ = Task.Run(async () =>
            {
                try { await handler(callId); }
                catch (Exception ex)
                {
                    _logger?.LogWarning(ex, "[CallLifecycle] Phantom dismiss handler failed for {CallId}", callId);
                }
            });
        }

        return true;
    }

    public bool IsAndroidPushCallPending(string callId)
    {
        lock (_voipLock)
        {
            return _pendingAndroidPushCalls.Contains(callId);
        }
    }

    private async Task<SipAccount?> ResolveIncomingPushAccountAsync(Guid? accountId, string? toUser, string? toDomain)
    {
        if (accountId.HasValue)
        {
            // An account that is already registered is preferred over a store lookup, so the
            // instance the SIP service is using is the one returned.
            var registeredMatch = _sipService.RegisteredAccounts.FirstOrDefault(a => a.Id == accountId.Value);
            if (registeredMatch != null)
            {
                return registeredMatch;
            }

            if (_sipAccountService != null)
            {
                return await _sipAccountService.GetAccountAsync(accountId.Value);
            }
        }

        // The user and domain lookup is used only when both are non-blank. With an unknown account
        // ID and no AOR, the result is null and the push is ignored.
        if (!string.IsNullOrWhiteSpace(toUser) && !string.IsNullOrWhiteSpace(toDomain))
        {
            return await FindAccountForIncomingCallAsync(toUser, toDomain);
        }

        return null;
    }
    
    /// <summary>
    /// Put a call on hold
    /// </summary>
    public Task<bool> HoldCallAsync(string callId)
        => SetHoldAsync(callId, true, "App");

    /// <summary>
    /// Take a call off hold
    /// </summary>
    public Task<bool> UnholdCallAsync(string callId)
        => SetHoldAsync(callId, false, "App");

    /// <summary>
    /// Set hold state with optional source tracking (for menu system logging).
    /// </summary>
    public async Task<bool> SetHoldAsync(string callId, bool onHold, string source = "App")
    {
        try
        {
            _logger?.LogInformation(
                "[CallLifecycle] SetHold command - CallId: {CallId}, OnHold: {OnHold}, Source: {Source}",
                callId,
                onHold,
                source);

            var success = onHold
                ? await _sipService.HoldCallAsync(callId)
                : await _sipService.UnholdCallAsync(callId);

            if (success)
            {
                // The cached hold state is written only after SIP confirms it, so a failed hold
                // leaves the UI and the cache unchanged.
                _callHoldStates[callId] = onHold;
                UpdateTrackedCallState(callId, onHold: onHold);
                // The handler whose name appears in the source string is skipped inside
                // SyncNativeCallStateAsync, so the native side that started the change is not
                // echoed back to itself.
                await SyncNativeCallStateAsync(
                    callId,
                    source,
                    onHold: onHold);
                _ = TrackCallEventAsync(
                    onHold ? "call_hold_enabled" : "call_hold_disabled",
                    callId,
                    source: source);
                _logger?.LogInformation(
                    "[CallLifecycle] Hold state updated - CallId: {CallId}, OnHold: {OnHold}",
                    callId,
                    onHold);
            }
            else
            {
                _logger?.LogWarning(
                    "[CallLifecycle] Failed to set hold state - CallId: {CallId}, OnHold: {OnHold}",
                    callId,
                    onHold);
            }

            return success;
        }
        catch (Exception ex)
        {
            _logger?.LogError(ex, "[CallLifecycle] Error setting hold state for call {CallId}", callId);
            throw;
        }
    }
    
    /// <summary>
    /// Toggle hold state
    /// </summary>
    public async Task<bool> ToggleHoldAsync(string callId, bool currentlyOnHold)
    {
        _logger?.LogDebug("[CallLifecycle] ToggleHold command - CallId: {CallId}, CurrentlyOnHold: {OnHold}",
            callId, currentlyOnHold);
        // The new state is computed from the caller's view of the current state, not the cache. A
        // stale caller value sends the same state again.
        return await SetHoldAsync(callId, !currentlyOnHold);
    }
    
    /// <summary>
    /// Send DTMF tone during active call
    /// </summary>
    public async Task<bool> SendDtmfAsync(string callId, string digit)
    {
        try
        {
            _logger?.LogDebug("[CallLifecycle] SendDtmf command - CallId: {CallId}, Digit: {Digit}", callId, digit);
            
            var success = await _sipService.SendDtmfAsync(callId, digit);
            
            if (success)
            {
                _logger?.LogDebug("[CallLifecycle] DTMF sent - CallId: {CallId}, Digit: {Digit}", callId, digit);
            }
            
            return success;
        }
        catch (Exception ex)
        {
            _logger?.LogError(ex, "[CallLifecycle] Error sending DTMF {Digit} for call {CallId}", digit, callId);
            throw;
        }
    }
    
    /// <summary>
    /// Transfer call to another party
    /// </summary>
    public async Task<bool> TransferCallAsync(string callId, string transferTarget)
    {
        try
        {
            _logger?.LogInformation("[CallLifecycle] TransferCall command - CallId: {CallId}, Target: {Target}",
                callId, transferTarget);
            
            // Update UI to show transferring state
            CallContext? ctx;
            _calls.TryGetValue(callId, out ctx);
            // The context is read without _callLock. If the call is unknown, no state is shown but
            // the transfer is still attempted.
            ctx?.ViewModel.UpdateState(CallState.Transferring);
            
            bool success = await _sipService.TransferCallAsync(callId, transferTarget);
            
            if (success)
            {
                _logger?.LogInformation("[CallLifecycle] Call transfer initiated - CallId: {CallId}, Target: {Target}",
                    callId, transferTarget);
                _ = TrackCallEventAsync("call_transfer_initiated", callId, source: "App");
            }
            else
            {
                _logger?.LogWarning("[CallLifecycle] Failed to transfer call - CallId: {CallId}", callId);
                // Revert to connected state
                ctx?.ViewModel.UpdateState(CallState.Connected);
            }
            
            return success;
        }
        catch (Exception ex)
        {
            _logger?.LogError(ex, "[CallLifecycle] Error transferring call {CallId} to {Target}", callId, transferTarget);
            
            // Revert to connected state on error
            if (_calls.TryGetValue(callId, out var ctx))
            {
                // On both failure and error the state returns to Connected, even if the call was
                // on hold before the transfer.
                ctx.ViewModel.UpdateState(CallState.Connected);
            }
            
            throw;
        }
    }

    /// <summary>
    /// Returns the ID of the account the call belongs to, or null if the call is unknown.
    /// </summary>
    public Guid? GetCallAccountId(string callId)
    {
        _calls.TryGetValue(callId, out var ctx);
        return ctx?.AccountId;
    }

    // Stored attended-transfer state. Set by StartAttendedTransferAsync once the
    // consultation call has been placed. Cleared by CompleteAttendedTransferAsync,
    // CancelAttendedTransferAsync, or by OnSipCallEnded when the consultation leg ends.
    private AttendedTransferContext? _attendedTransferContext;

    /// <summary>
    /// Start an attended transfer: hold the original call and make a consultation call to the destination.
    /// Returns true when the consultation call was started.
    /// </summary>
    public async Task<bool> StartAttendedTransferAsync(
        string originalCallId,
        string destination,
        Guid? accountId = null,
        string? originalCallNumber = null,
        string? originalCallDisplayName = null)
    {
        try
        {
            _logger?.LogInformation(
                "[CallLifecycle] StartAttendedTransfer - original: {Original}, destination: {Destination}",
                originalCallId, destination);

            // The original call must be held before the consultation call starts. If hold fails,
            // nothing is placed.
            var held = await SetHoldAsync(originalCallId, true, "AttendedTransfer");
            if (!held)
            {
                _logger?.LogWarning("[CallLifecycle] Could not hold original call {CallId} for attended transfer", originalCallId);
                return false;
            }

            // Without an explicit account, the consultation call goes out on the same account as
            // the original call. It uses the current account only if the original is unknown.
            var effectiveAccountId = accountId ?? GetCallAccountId(originalCallId);
            var consultationCallId = await MakeCallAsync(destination, effectiveAccountId);

            // MakeCallAsync can also throw, for example when no microphone is found. That case
            // goes to the catch below and returns false without unholding the original.
            if (consultationCallId == null)
            {
                _logger?.LogWarning("[CallLifecycle] Consultation call failed to start for attended transfer — unholding original");
                await SetHoldAsync(originalCallId, false, "AttendedTransferRollback");
                return false;
            }

            // Display fallbacks chain down to the call ID. Example: with no number or name passed,
            // all three fields hold the original call ID.
            _attendedTransferContext = new AttendedTransferContext(
                OriginalCallId: originalCallId,
                ConsultationCallId: consultationCallId,
                OriginalCallNumber: originalCallNumber ?? originalCallId,
                OriginalCallDisplayName: originalCallDisplayName ?? originalCallNumber ?? originalCallId);

            _ = TrackCallEventAsync(
                "call_attended_transfer_started",
                originalCallId,
                source: "App");
            _logger?.LogInformation(
                "[CallLifecycle] Attended transfer started: original={Original}, consultation={Consultation}",
                originalCallId, consultationCallId);
            return true;
        }
        catch (Exception ex)
        {
            _logger?.LogError(ex, "[CallLifecycle] Error starting attended transfer for {CallId}", originalCallId);
            return false;
        }
    }

    /// <summary>
    /// Complete the attended transfer: send SIP REFER to original call's Contact.
    /// </summary>
    public async Task<bool> CompleteAttendedTransferAsync()
    {
        var ctx = _attendedTransferContext;
        if (ctx == null)
        {
            _logger?.LogWarning("[CallLifecycle] CompleteAttendedTransfer called with no active transfer context");
            return false;
        }

        try
        {
            _logger?.LogInformation("[CallLifecycle] CompleteAttendedTransfer: {Original} → {Consultation}",
                ctx.OriginalCallId, ctx.ConsultationCallId);

            // The context is cleared before the REFER is sent. When the consultation leg then
            // ends, OnSipCallEnded finds no matching transfer and does not unhold the original.
            _attendedTransferContext = null;
            var success = await _sipService.AttendedTransferAsync(ctx.OriginalCallId, ctx.ConsultationCallId);

            if (success)
            {
                _ = TrackCallEventAsync("call_attended_transfer_completed", ctx.OriginalCallId, source: "App");
                _logger?.LogInformation("[CallLifecycle] Attended transfer completed successfully");
            }
            else
            {
                _logger?.LogWarning("[CallLifecycle] Attended transfer REFER failed — resuming original call");
                // Only a false result resumes the original call. An exception returns false with
                // the original still on hold and the context already cleared.
                await SetHoldAsync(ctx.OriginalCallId, false, "AttendedTransferFailed");
            }

            return success;
        }
        catch (Exception ex)
        {
            _logger?.LogError(ex, "[CallLifecycle] Error completing attended transfer");
            return false;
        }
    }

    /// <summary>
    /// Cancel the in-progress attended transfer: hang up the consultation call and resume the original.
    /// </summary>
    public async Task CancelAttendedTransferAsync()
    {
        var ctx = _attendedTransferContext;
        if (ctx == null) return;

        // The context is cleared before the consultation hangup, so its CallEnded event does not
        // also unhold the original. The original is resumed exactly once, below.
        _attendedTransferContext = null;

        _logger?.LogInformation("[CallLifecycle] CancelAttendedTransfer — hanging up consultation {Consultation}, resuming {Original}",
            ctx.ConsultationCallId, ctx.OriginalCallId);

        try
        {
            await EndCallAsync(ctx.ConsultationCallId, "AttendedTransferCancelled");
        }
        catch { /* ignore — consultation may already be gone */ }

        await SetHoldAsync(ctx.OriginalCallId, false, "AttendedTransferCancelled");
        _ = TrackCallEventAsync("call_attended_transfer_cancelled", ctx.OriginalCallId, source: "App");
    }

    /// <summary>True while an attended transfer (original held + consultation call open) is in progress.</summary>
    public bool IsAttendedTransferActive => _attendedTransferContext != null;

    /// <summary>Call ID of the original (held) call during an active attended transfer, or null.</summary>
    public string? AttendedTransferOriginalCallId => _attendedTransferContext?.OriginalCallId;

    /// <summary>
    /// Dialled number of the original (held) call during an active attended transfer, or null.
    /// </summary>
    public string? AttendedTransferOriginalCallNumber => _attendedTransferContext?.OriginalCallNumber;

    /// <summary>
    /// Display name of the original (held) call during an active attended transfer, or null.
    /// </summary>
    public string? AttendedTransferOriginalCallDisplayName => _attendedTransferContext?.OriginalCallDisplayName;

    /// <summary>Call ID of the consultation call during an active attended transfer, or null.</summary>
    public string? AttendedTransferConsultationCallId => _attendedTransferContext?.ConsultationCallId;
    
    /// <summary>
    /// Set mute state with optional source tracking (for menu system logging).
    /// </summary>
    public async Task<bool> SetMuteAsync(string callId, bool muted, string source = "App")
    {
        try
        {
            _logger?.LogInformation(
                "[CallLifecycle] SetMute command - CallId: {CallId}, Muted: {Muted}, Source: {Source}",
                callId,
                muted,
                source);

            if (_audioMuteController == null)
            {
                _logger?.LogWarning("[CallLifecycle] Audio mute controller not available - cannot set mute state");
                return false;
            }

            // Mute is refused for unknown or ending calls, so a late toggle does not create mute
            // state for a call being torn down.
            if (!_calls.TryGetValue(callId, out var ctx) || ctx.IsEnding || ctx.IsProcessingEnd)
            {
                _logger?.LogWarning("[CallLifecycle] Ignoring mute change for inactive call {CallId}", callId);
                return false;
            }

            // The audio is muted first. The cache, the view model and the native handlers are
            // updated only after that succeeds; an exception leaves all of them as they were.
            await _audioMuteController.SetMutedAsync(muted);
            _callMuteStates[callId] = muted;
            UpdateTrackedCallState(callId, muted);
            await SyncNativeCallStateAsync(callId, source, muted: muted);
            _ = TrackCallEventAsync(muted ? "call_mute_enabled" : "call_mute_disabled", callId, source: source);
            return true;
        }
        catch (Exception ex)
        {
            _logger?.LogError(ex, "[CallLifecycle] Error setting mute state for call {CallId}", callId);
            return false;
        }
    }

    /// <summary>
    /// Toggle mute state for active call (call through lifecycle to maintain consistent logging).
    /// </summary>
    public Task<bool> ToggleMuteAsync(string callId, bool currentlyMuted)
        => SetMuteAsync(callId, !currentlyMuted, "App");
    
    /// <summary>
    /// Set speaker state for active call (call through lifecycle to maintain consistent logging).
    /// </summary>
    public async Task<bool> ToggleSpeakerAsync(string callId, bool speakerOn)
    {
        try
        {
            _logger?.LogInformation("[CallLifecycle] ToggleSpeaker: {Mode} requested - CallId: {CallId}",
                speakerOn ? "Speaker" : "Earpiece", callId);
            
            if (_audioService == null)
            {
                _logger?.LogWarning("[CallLifecycle] AudioService not available - cannot toggle speaker");
                return false;
            }

            // The route is device-wide, not per call, so the call ID is only used to require an
            // active call.
            if (!_calls.TryGetValue(callId, out var ctx) || ctx.IsEnding || ctx.IsProcessingEnd)
            {
                _logger?.LogWarning("[CallLifecycle] Ignoring speaker change for inactive call {CallId}", callId);
                return false;
            }
            
            // Speaker: true (speakerphone), Earpiece: false
            AudioRoute targetRoute = speakerOn ? AudioRoute.Speaker : AudioRoute.Earpiece;
            
            await _audioService.SetAudioRouteAsync(targetRoute);
            
            _logger?.LogInformation("[CallLifecycle] Audio route set to {Route}", targetRoute);
            return true;
        }
        catch (Exception ex)
        {
            _logger?.LogError(ex, "[CallLifecycle] Error toggling speaker for call {CallId}", callId);
            return false;
        }
    }
    
    // ========== SIP Event Handlers ==========
    
    private void OnSipCallStarted(object? sender, SipServiceCallEventArgs e)
    {
        try
        {
            _logger?.LogInformation("[CallLifecycle] SIP CallStarted event - CallId: {CallId}, Account: {AccountName}", 
                e.CallId, e.AccountName);
            
            // Update call context with account info
            if (_calls.TryGetValue(e.CallId, out var context))
            {
                lock (_callLock)
                {
                    // Update context with account info if not already set
                    if (!context.AccountId.HasValue && e.AccountId.HasValue)
                    {
                        context.AccountId = e.AccountId;
                        context.AccountName = e.AccountName;
                        _logger?.LogInformation(
                            "[CallLifecycle] Updated outbound call account info - AccountId: {AccountId}, AccountName: {AccountName}",
                            e.AccountId, e.AccountName);
                    }
                    
                    // Ensure CallViewModel has the account name
                    if (!string.IsNullOrEmpty(e.AccountName))
                    {
                        context.ViewModel.SetAccountName(e.AccountName);
                        _logger?.LogDebug("[CallLifecycle] Updated CallViewModel with account name: {AccountName}",
                            e.AccountName);
                    }
                }
            }
        }
        catch (Exception ex)
        {
            _logger?.LogError(ex, "[CallLifecycle] Error handling call started event");
        }
    }
    
    /// <summary>
    /// Operator console coordinator that claims inbound monitor legs.
    /// </summary>
    public MonitorSessionCoordinator? MonitorCoordinator { get; set; }

    private void OnSipIncomingCall(object? sender, SipServiceCallEventArgs e)
    {
        try
        {
            _logger?.LogInformation("[CallLifecycle] SIP IncomingCall event - CallId: {CallId}, From: {From}", 
                e.CallId, e.RemoteParty);

            // Track incoming SIP signal before UI/transport branching.
            _ = TrackCallEventAsync(
                "sip_incoming_call_received",
                e.CallId,
                direction: e.Direction.ToString(),
                remoteParty: e.RemoteParty,
                extra: new Dictionary<string, object?>
                {
                    ["display_name"] = e.DisplayName,
                    ["system_call_id"] = e.SystemCallId
                });

            // Auto-reject calls the user declined before the SIP INVITE arrived.
            bool isPreDeclined;
            lock (_voipLock)
            {
                // Remove returns true only once per ID. A repeated INVITE for the same
                // pre-declined call is therefore not auto-rejected a second time and goes through
                // the normal path.
                isPreDeclined = _preDeclinedCalls.Remove(e.CallId);
            }

            if (isPreDeclined)
            {
                _logger?.LogInformation("[CallLifecycle] INVITE arrived for pre-declined call {CallId} - auto-rejecting with 486", e.CallId);
                var preDeclineStartTime = DateTime.Now;
                // The pre-declined call never gets a context, so OnSipCallEnded finds nothing to
                // record for it. The history row is written here instead, using the arrival time
                // of the INVITE as its start time.
                _ = Task.Run(async () =>
                {
                    try
                    {
                        await _sipService.RejectCallAsync(e.CallId);
                        _logger?.LogInformation("[CallLifecycle] Pre-declined call {CallId} auto-rejected successfully", e.CallId);
                    }
                    catch (Exception ex)
                    {
                        _logger?.LogWarning(ex, "[CallLifecycle] Failed to auto-reject pre-declined call {CallId}", e.CallId);
                    }
                    try
                    {
                        await WriteCallHistoryAsync(
                            e.CallId,
                            startTime: preDeclineStartTime,
                            answerTime: null,
                            accountId: e.AccountId,
                            accountName: e.AccountName,
                            remoteParty: e.RemoteParty,
                            direction: CallDirection.Inbound,
                            displayName: e.DisplayName,
                            endReason: "declined",
                            systemCallId: e.SystemCallId);
                    }
                    catch (Exception ex)
                    {
                        _logger?.LogError(ex, "[CallLifecycle] Error writing call history for pre-declined call {CallId}", e.CallId);
                    }
                });
                return;
            }

            // Auto-answer monitor legs claimed by the operator console coordinator.
            // No UI, no CallKit — the coordinator owns the leg.
            if (MonitorCoordinator?.TryClaimInboundCall(e.CallId, e.DisplayName, e.CustomHeaders) == true)
            {
                _logger?.LogInformation("[CallLifecycle] Inbound call {CallId} claimed as an Operator Console monitor leg — auto-answering", e.CallId);
                _ = System.Threading.Tasks.Task.Run(async () =>
                {
                    try
                    {
                        await AnswerCallAsync(e.CallId);
                    }
                    catch (Exception ex)
                    {
                        _logger?.LogError(ex, "[CallLifecycle] Failed to auto-answer monitor leg {CallId}", e.CallId);
                        // If the auto-answer throws, the coordinator is told to release the leg so
                        // it does not keep waiting for a monitor that never connects.
                        MonitorCoordinator?.End(e.CallId);
                    }
                });
                return;
            }

            bool isVoipPushCall = false;
            bool isAndroidPushCall = false;
            bool isPreAccepted = false;
            PendingIncomingPlatformAction pendingAndroidAction = PendingIncomingPlatformAction.None;

            // All four push-related collections are read and consumed in one _voipLock section. An
            // AnswerCallAsync or RejectCallAsync running at the same moment then sees either the
            // state before this INVITE or the state after it, never a mix.
            lock (_voipLock)
            {
                // Check if this call was already reported to iOS CallKit via VoIP push
                if (_pendingVoipCalls.ContainsKey(e.CallId))
                {
                    isVoipPushCall = true;
                    _pendingVoipCalls.Remove(e.CallId);
                    _logger?.LogInformation("[CallLifecycle] SIP INVITE arrived for VoIP push call {CallId} - CallKit already notified", e.CallId);
                }

                // Consume pre-accepted entries — the user answered BEFORE the SIP INVITE arrived.
                // If present, AnswerCallAsync will be triggered after context is created.
                isPreAccepted = _preAcceptedCalls.Remove(e.CallId);
                if (isPreAccepted)
                {
                    _logger?.LogInformation("[CallLifecycle] INVITE arrived for pre-accepted call {CallId} - will auto-answer (CallKit user tapped Answer during VoIP push window)", e.CallId);
                }

                // Removing the ID here ends the push phantom window. From this point
                // TryDismissPhantomImmediately returns false for this call, and the platform
                // handlers fall through to the ordinary SIP reject and end paths.
                if (_pendingAndroidPushCalls.Remove(e.CallId))
                {
                    _pendingAndroidPushTimestamps.Remove(e.CallId);
                    isAndroidPushCall = true;
                    _logger?.LogInformation("[CallLifecycle] SIP INVITE arrived for Android push call {CallId} - native incoming UI already shown", e.CallId);
                }

                // Pick up any platform Answer/Reject intent that arrived before the SIP
                // INVITE was delivered. We remove it here and replay it below once we hold
                // no locks.
                if (_pendingAndroidActions.TryGetValue(e.CallId, out pendingAndroidAction))
                {
                    _pendingAndroidActions.Remove(e.CallId);
                }
            }

            CallViewModel callViewModel;
            lock (_callLock)
            {
                // The duplicate check runs after the push flags were consumed above. A repeated
                // INVITE for a known call therefore also drops any stale pre-accept or queued
                // action for it, but it leaves the existing context untouched.
                if (_calls.ContainsKey(e.CallId))
                {
                    _logger?.LogInformation("[CallLifecycle] Ignoring duplicate SIP INVITE for existing call {CallId}", e.CallId);
                    return;
                }

                callViewModel = new CallViewModel(
                    e.CallId,
                    e.RemoteParty,
                    e.Direction,
                    e.DisplayName,
                    e.AccountName);
                ApplyTrackedCallState(callViewModel);

                var context = new CallContext
                {
                    ViewModel = callViewModel,
                    StartTime = DateTime.Now,
                    AnswerTime = null,
                    AccountId = e.AccountId,
                    AccountName = e.AccountName
                };

                _calls[e.CallId] = context;
                _logger?.LogInformation("[CallLifecycle] Call started at {StartTime} on account {AccountName}", 
                context.StartTime, context.AccountName ?? "Unknown");
            }

            // Trigger UI update
            if (isPreAccepted)
            {
                _logger?.LogInformation("[CallLifecycle] Auto-answering pre-accepted call {CallId} (skipping ShowIncomingCallUI)", e.CallId);

                // Answer on a background task so the SIP event handler completes first.
                _ = System.Threading.Tasks.Task.Run(async () =>
                {
                    try
                    {
                        var preAnswered = await AnswerCallAsync(e.CallId);

                        // A false result covers mic denial (which also rejects the SIP call), a
                        // context already marked ending, or the SIP call vanishing. In each case
                        // the CallKit entry would otherwise stay on screen, so it is ended here.
                        if (!preAnswered)
                        {
                            _logger?.LogWarning("[CallLifecycle] Auto-answer of pre-accepted call {CallId} returned false — cleaning up CallKit", e.CallId);
                            await TryEndTrackedCallKitCallAsync(e.CallId, "PreAcceptAnswerFailed");
                        }
                    }
                    catch (Exception ex)
                    {
                        _logger?.LogError(ex, "[CallLifecycle] Exception while auto-answering pre-accepted call {CallId}", e.CallId);
                        try
                        {
                            await TryEndTrackedCallKitCallAsync(e.CallId, "PreAcceptAnswerException");
                        }
                        catch { }
                    }
                });
            }
            else
            {
                _logger?.LogInformation("[CallLifecycle] Firing ShowIncomingCallUI event (isAndroidPushCall={IsAndroidPush})", isAndroidPushCall);
                ShowIncomingCallUI?.Invoke(this, callViewModel);
            }
            
            // Report to CallKit for incoming calls (iOS only)
            // This is critical for showing system-level UI
            // IMPORTANT: Check if VoIP push already reported this call to avoid duplicates!
            if (_reportIncomingCallHandler != null && !isVoipPushCall)
            {
                var callId = e.CallId;
                var remoteParty = e.RemoteParty;
                var displayName = e.DisplayName ?? e.RemoteParty;
                
                _ = Task.Run(async () =>
                {
                    try
                    {
                        // Give VoIP push a chance to register first
                        await Task.Delay(200);
                        
                        // Check which mechanism handled this call
                        bool viaVoIPPush = _callKitUuids.ContainsKey(callId);
                        if (!viaVoIPPush)
                        {
                            // Double-check the pending list
                            lock (_voipLock)
                            {
                                viaVoIPPush = _pendingVoipCalls.ContainsKey(callId);
                            }
                        }
                        
                        // If VoIP push already reported CallKit, skip our notification to avoid duplicate UI
                        if (viaVoIPPush)
                        {
                            _logger?.LogInformation("[CallLifecycle] Skipping CallKit report - VoIP push registered for {CallId} during grace period", callId);
                            return;
                        }
                        
                        // Check if call is still active (might have ended during grace period)
                        if (!_calls.ContainsKey(callId))
                        {
                            _logger?.LogInformation("[CallLifecycle] Skipping CallKit report - call {CallId} already ended during grace period", callId);
                            return;
                        }
                        
                        _logger?.LogInformation("[CallLifecycle] Reporting incoming call to CallKit - CallId: {CallId}", callId);
                        // Ask iOS CallKit to show the incoming call UI.
                        var callKitUuid = await _reportIncomingCallHandler(callId, remoteParty, displayName);
                        
                        // Store UUID mapping if successful
                        if (!string.IsNullOrEmpty(callKitUuid))
                        {
                            // This mapping is what TryEndTrackedCallKitCallAsync later uses to end
                            // the CallKit entry. If CallKit returns no UUID, the call ends in the
                            // app without a CallKit end request.
                            _callKitUuids[callId] = callKitUuid;
                            _callKitUuidTimestamps[callId] = DateTime.UtcNow;
                            _logger?.LogInformation("[CallLifecycle] CallKit UUID registered: {CallId} -> {UUID}", 
                                callId, callKitUuid);
                        }
                        else
                        {
                            _logger?.LogWarning("[CallLifecycle] CallKit returned null UUID for call {CallId}", callId);
                        }
                    }
                    catch (Exception ex)
                    {
                        _logger?.LogWarning(ex, "[CallLifecycle] Failed to report incoming call to CallKit");
                    }
                });
            }
            else if (isVoipPushCall)
            {
                _logger?.LogDebug("[CallLifecycle] Skipping CallKit notification - already reported via VoIP push");
            }

            // Replay any queued platform Answer/Reject now that the lifecycle
            // state is fully populated.
            if (pendingAndroidAction != PendingIncomingPlatformAction.None)
            {
                // The action was captured by value before the task starts, so a later platform
                // intent for the same ID cannot change what gets replayed here.
                _ = Task.Run(async () =>
                {
                    try
                    {
                        switch (pendingAndroidAction)
                        {
                            case PendingIncomingPlatformAction.Answer:
                                await AnswerCallAsync(e.CallId);
                                break;
                            case PendingIncomingPlatformAction.Reject:
                                await RejectCallAsync(e.CallId);
                                break;
                            case PendingIncomingPlatformAction.End:
                                await EndCallAsync(e.CallId, "AndroidConnectionServicePending");
                                break;
                        }
                    }
                    catch (Exception ex)
                    {
                        _logger?.LogError(ex, "[CallLifecycle] Failed to replay pending Android action {Action} for {CallId}",
                            pendingAndroidAction, e.CallId);
                    }
                });
            }
        }
        catch (Exception ex)
        {
            _logger?.LogError(ex, "[CallLifecycle] Error handling incoming call event");
        }
    }
    
    private void OnSipCallAnswered(object? sender, SipServiceCallEventArgs e)
    {
        try
        {
            _logger?.LogInformation("[CallLifecycle] SIP CallAnswered event - CallId: {CallId}", e.CallId);
            _ = TrackCallEventAsync(
                "call_connected",
                e.CallId,
                direction: e.Direction.ToString(),
                remoteParty: e.RemoteParty,
                extra: new Dictionary<string, object?>
                {
                    ["display_name"] = e.DisplayName,
                    ["system_call_id"] = e.SystemCallId
                });

            CallViewModel? answeredCallViewModel = null;

            lock (_callLock)
            {
                var answerTime = DateTime.Now;

                if (_calls.TryGetValue(e.CallId, out var context))
                {
                    // The answer time is set under _callLock, and OnSipCallEnded reads it under
                    // the same lock, so the duration always uses a consistent value.
                    context.AnswerTime = answerTime;

                    // Update account info if not already set (for outbound calls)
                    if (!context.AccountId.HasValue && e.AccountId.HasValue)
                    {
                        context.AccountId = e.AccountId;
                        context.AccountName = e.AccountName;
                    }
                    
                    _logger?.LogInformation("[CallLifecycle] Call answered at {AnswerTime}", answerTime);
                    context.ViewModel.UpdateState(CallState.Connected);

                    // Capture the view model while holding the lock.
                    answeredCallViewModel = context.ViewModel;
                }
                else if (_recentlyEndedCalls.ContainsKey(e.CallId))
                {
                    // The call already ended but a CallAnswered event for the same CallId is
                    // still being delivered. Recreating the context here would leave the UI
                    // stuck in Connected with no DismissCallUI, so we drop the event and hang
                    // up the SIP leg one more time.
                    _logger?.LogWarning("[CallLifecycle] Ignoring late CallAnswered for recently-ended call {CallId} - not resurrecting context", e.CallId);
                    _ = Task.Run(async () =>
                    {
                        try
                        {
                            await _sipService.HangupCallAsync(e.CallId);
                        }
                        catch (Exception hangupEx)
                        {
                            _logger?.LogWarning(hangupEx, "[CallLifecycle] Hangup of late-answered call {CallId} threw", e.CallId);
                        }
                    });
                    // Don't invoke ShowActiveCallUI — the UI has already dismissed.
                    answeredCallViewModel = null;
                }
                else
                {
                    // Context doesn't exist - create a new one (can happen if call was accepted via CallKit/PushKit)
                    var callViewModel = new CallViewModel(
                        e.CallId,
                        e.RemoteParty,
                        e.Direction,
                        e.DisplayName,
                        e.AccountName);
                    callViewModel.UpdateState(CallState.Connected);
                    ApplyTrackedCallState(callViewModel);

                    var newContext = new CallContext
                    {
                        ViewModel = callViewModel,
                        StartTime = answerTime,
                        AnswerTime = answerTime,
                        AccountId = e.AccountId,
                        AccountName = e.AccountName
                    };

                    _calls[e.CallId] = newContext;

                    _logger?.LogInformation("[CallLifecycle] Call answered at {AnswerTime} (created new context)", answerTime);

                    answeredCallViewModel = callViewModel;
                }

                // Note: DismissCallUI is NOT fired here - only when call actually ends via
                // CallEnded or CallFailed events. This ensures the Hangup button remains
                // available during active calls.

            }

            if (answeredCallViewModel == null)
                return;

            // Monitor legs have a context, so their history and end handling run normally, but no
            // active-call UI or presenter session is started.
            if (MonitorCoordinator?.IsMonitorLeg(e.CallId) == true)
            {
                _logger?.LogInformation("[CallLifecycle] Suppressing active-call UI for monitor leg {CallId}", e.CallId);
                return;
            }

            // Trigger UI update - this is CRITICAL for showing Hangup button on platform-
            // owned calls.
            _logger?.LogInformation("[CallLifecycle] Firing ShowActiveCallUI event");
            ShowActiveCallUI?.Invoke(this, answeredCallViewModel);

            if (_platformCallPresenter != null)
            {
                // The values are copied out before the task starts, so the presenter gets the
                // names as they were when the call was answered.
                var contactName = answeredCallViewModel.DisplayName ?? answeredCallViewModel.Number ?? e.CallId;
                var contactNumber = answeredCallViewModel.Number ?? string.Empty;
                var isIncoming = answeredCallViewModel.IsIncoming;
                _ = Task.Run(async () =>
                {
                    try
                    {
                        await _platformCallPresenter.OnCallAnsweredAsync(e.CallId, contactName, contactNumber, isIncoming);
                    }
                    catch (Exception presenterEx)
                    {
                        _logger?.LogWarning(presenterEx, "[CallLifecycle] Platform presenter failed on answer for {CallId}", e.CallId);
                    }
                });
            }
        }
        catch (Exception ex)
        {
            _logger?.LogError(ex, "[CallLifecycle] Error handling call answered event");
        }
    }
    
    /// <summary>
    /// Declared async void because it is a SIP event handler. Callers such as OnSipCallFailed and
    /// NotifyCancelledPushCall get control back at the first await and cannot observe its
    /// completion, so every step after that point catches its own exceptions and none escape to the
    /// caller.
    /// </summary>
    private async void OnSipCallEnded(object? sender, SipServiceCallEventArgs e)
    {
        // Stop monitoring the call regardless of whether it was tracked.
        MonitorCoordinator?.End(e.CallId);
        try
        {
            _logger?.LogInformation("[CallLifecycle] SIP CallEnded for {CallId} - Reason: {Reason}", e.CallId, e.Reason ?? "Unknown");

            CallContext? context;
            if (!_calls.TryGetValue(e.CallId, out context))
            {
                // With no context there is no history to write. Only the presenter session and the
                // CallKit entry are ended, and CallKit gets the Failed reason.
                _logger?.LogWarning("[CallLifecycle] No call context found for {CallId} - cleaning up platform presenter and CallKit anyway", e.CallId);
                // Even without lifecycle context, still tear down the voice session and CallKit
                if (_platformCallPresenter != null)
                {
                    try { await _platformCallPresenter.StopCallSessionAsync(e.CallId); } catch { }

                    // The platform session may also be keyed by the remote party
                    // instead of the call ID; tear that down as well.
                    if (!string.IsNullOrEmpty(e.RemoteParty) && e.RemoteParty != e.CallId)
                    {
                        // Outbound sessions are started keyed by the destination, not the SIP ID,
                        // so the remote party is tried as a second key.
                        try { await _platformCallPresenter.StopCallSessionAsync(e.RemoteParty); } catch { }
                    }
                }
                await TryEndTrackedCallKitCallAsync(e.CallId, "SipCallEnded-NoContext", CallKitEndReason.Failed);
                return;
            }

            // Prevent multiple calls from processing the same end event
            lock (_callLock)
            {
                // Checking and setting IsProcessingEnd under _callLock lets only the first
                // CallEnded for a context proceed. OnSipCallFailed forwards here too, so a failed
                // call that also raises CallEnded reaches this point twice; the second one is
                // dropped.
                if (context.IsProcessingEnd)
                {
                    _logger?.LogWarning("[CallLifecycle] Already processing call end for {CallId} - ignoring duplicate CallEnded event", e.CallId);
                    return;
                }
                context.IsProcessingEnd = true;
            }
            
            try
            {
                // Update state to Ended
                context.ViewModel.UpdateState(CallState.Ended);
                
                // Capture all call data while holding lock to prevent race conditions
                DateTime? startTime, answerTime;
                Guid? accountId;
                string? accountName;
                string? remoteParty;
                // Incoming calls are always recorded as Inbound; otherwise the event direction is used
                CallDirection direction;
                string? displayName;
                bool endedLocally;
                
                lock (_callLock)
                {
                    startTime = context.StartTime;
                    answerTime = context.AnswerTime;
                    accountId = context.AccountId;
                    accountName = context.AccountName;
                    remoteParty = context.ViewModel.Number;
                    // An incoming call is always recorded as Inbound, whatever the event carries.
                    // This matters for the event built in NotifyCancelledPushCall, which always
                    // says Inbound.
                    direction = context.ViewModel.IsIncoming ? CallDirection.Inbound : e.Direction;
                    displayName = context.ViewModel.DisplayName;
                    // Tracks whether the end was requested locally (EndCallAsync marked the call as ending).
                    endedLocally = context.IsEnding;
                }

            // If the consultation leg of an attended transfer dropped, clear the
            // transfer and resume the original call.
            if (_attendedTransferContext is { } transferCtx
                && transferCtx.ConsultationCallId == e.CallId)
            {
                _attendedTransferContext = null;
                _logger?.LogInformation(
                    "[CallLifecycle] Consultation leg {CallId} dropped — unholding original call {Original}",
                    e.CallId, transferCtx.OriginalCallId);
                _ = Task.Run(async () =>
                {
                    try { await SetHoldAsync(transferCtx.OriginalCallId, false, "ConsultationDropped"); }
                    catch (Exception ex) { _logger?.LogWarning(ex, "[CallLifecycle] Failed to unhold original call after consultation drop"); }
                });
            }

                // Remove call from tracking FIRST to prevent duplicate processing
                _calls.TryRemove(e.CallId, out _);
                MarkCallRecentlyEnded(e.CallId);

                _logger?.LogDebug("[CallLifecycle] Call {CallId} ended - Direction: {Direction}, RemoteParty: {RemoteParty}", e.CallId, direction, remoteParty);

            // This also drops mute and hold caches. A CallAnswered arriving later cannot restore
            // them, because it is dropped as recently ended.
            RemovePendingVoipCall(e.CallId);

                // Calculate duration
                TimeSpan duration = TimeSpan.Zero;
                if (answerTime.HasValue)
                {
                    // The duration is measured from answer, not start. Example: answered at
                    // 10:00:05 and ended at 10:02:05 gives 120 seconds, and an unanswered call
                    // gives 0.
                    duration = DateTime.Now - answerTime.Value;
                }

                // Track the end event up front. Do NOT block on historical CDR writes here.
                _ = TrackCallEventAsync(
                    "call_ended",
                    e.CallId,
                    direction: direction.ToString(),
                    remoteParty: remoteParty ?? e.RemoteParty,
                    source: null,
                    reason: e.Reason,
                    extra: new Dictionary<string, object?>
                    {
                        ["display_name"] = displayName,
                        ["system_call_id"] = e.SystemCallId,
                        ["answered"] = answerTime.HasValue,
                        ["duration_seconds"] = Math.Max(0d, duration.TotalSeconds)
                    });

                // Store call record in database with SIP-level details (non-blocking)
                _ = Task.Run(async () =>
                {
                    try
                    {
                        await WriteCallHistoryAsync(
                            e.CallId,
                            startTime,
                            answerTime,
                            accountId,
                            accountName,
                            remoteParty ?? e.RemoteParty,
                            direction,
                            displayName,
                            e.Reason,
                            e.SystemCallId);
                    }
                    catch (Exception dbEx)
                    {
                        _logger?.LogError(dbEx, "[CallLifecycle] Error writing call history for {CallId}", e.CallId);
                    }
                });

                // Map SIP end type to CallKit end reason:
                // - Inbound unanswered = Cancelled
                // - Answered = RemoteEnded
                // - Otherwise = Unanswered
                var callKitEndReason = direction == CallDirection.Inbound && answerTime == null
                    ? CallKitEndReason.Cancelled
                    : answerTime != null
                        ? CallKitEndReason.RemoteEnded
                        : CallKitEndReason.Unanswered;

                await TryEndTrackedCallKitCallAsync(e.CallId, "SipCallEnded", callKitEndReason);

                if (_platformCallPresenter != null)
                {
                    try
                    {
                        await _platformCallPresenter.StopCallSessionAsync(e.CallId);

                        // Outbound sessions are started keyed by the dialled destination.
                        if (direction == CallDirection.Outbound && !string.IsNullOrEmpty(remoteParty) && remoteParty != e.CallId)
                        {
                            await _platformCallPresenter.StopCallSessionAsync(remoteParty);
                        }
                    }
                    catch (Exception presenterEx)
                    {
                        _logger?.LogWarning(presenterEx, "[CallLifecycle] Platform presenter failed on call end for {CallId}", e.CallId);
                    }
                }

                _logger?.LogDebug("[CallLifecycle] Firing DismissCallUI for {CallId} (subscribers: {Count})",
                    e.CallId, DismissCallUI?.GetInvocationList()?.Length ?? 0);
                DismissCallUI?.Invoke(this, e.CallId);

                // The account is scheduled for unregistration after every end that carries an
                // account ID. The grace period is left to the SIP service.
                if (e.AccountId.HasValue)
                {
                    _sipService.ScheduleUnregisterAfterGracePeriod(e.AccountId.Value);
                }

                // Surface friendly "call failed" alerts for outbound calls that
                // never connected and were not ended by the user.
                if (direction == CallDirection.Outbound && answerTime == null && !endedLocally)
                {
                    var friendly = MapEndReasonToFriendlyMessage(e.Reason);
                    if (friendly != null)
                    {
                        // The alert title falls back from the tracked number, to the event's
                        // remote party, to the words "the number".
                        var displayNumber = !string.IsNullOrWhiteSpace(remoteParty)
                            ? remoteParty!
                            : (!string.IsNullOrWhiteSpace(e.RemoteParty) ? e.RemoteParty! : "the number");
                        _ = ShowOutboundCallFailedAlertAsync(displayNumber, friendly);
                    }
                }
            }
            finally
            {
                _logger?.LogDebug("[CallLifecycle] End processing complete for {CallId}", e.CallId);
            }
        }
        catch (Exception ex)
        {
            _logger?.LogError(ex, "[CallLifecycle] Error handling call ended event for {CallId}", e.CallId);
        }
    }

    /// <summary>
    /// Translate a raw SIP end-reason string into a sentence the user
    /// can act on. Returns null for events that shouldn't be surfaced — most
    /// importantly local user-initiated hangup/cancel, which the user already
    /// knows about because they took the action.
    /// </summary>
    private static string? MapEndReasonToFriendlyMessage(string? reason)
    {
        // Blank reasons and user-driven ends produce no alert. The cancel, hangup and 487 checks
        // run first, so "487 Request Terminated" stays silent even though it is a failure code.
        if (string.IsNullOrWhiteSpace(reason)) return null;
        var ru = reason.Trim().ToLowerInvariant();

        // User-initiated — don't shout at them with an alert about what they did.
        if (ru == "hangup" || ru == "local_hangup" || ru == "remote_cancel"
            || ru == "cancelled" || ru == "answer_threw" || ru == "unknown") return null;
        if (ru.Contains("cancel") || ru.Contains("hangup") || ru.Contains("487")) return null;

        // The checks are matched in this order and the first one wins. Example: "486 Busy Here"
        // gives the busy text, and "408 Request Timeout" gives "No answer."
        if (ru.Contains("not found") || ru.Contains("404"))
            return "The number wasn't recognised. Check the number and that you're using the right account.";
        if (ru == "busy" || ru.Contains("busy") || ru.Contains("486"))
            return "The number is busy.";
        if (ru == "rejected" || ru.Contains("decline") || ru.Contains("603"))
            return "The call was declined.";
        if (ru == "timeout" || ru.Contains("timeout") || ru.Contains("408"))
            return "No answer.";
        if (ru == "unavailable" || ru.Contains("unavailable") || ru.Contains("480"))
            return "The number is unavailable right now.";
        if (ru.Contains("forbidden") || ru.Contains("403"))
            return "You don't have permission to call this number from this account.";

        // Generic fallback that still tells the user something useful.
        return $"The call couldn't be connected ({reason}).";
    }

    /// <summary>
    /// Surface a friendly alert when an outbound call could not be set up.
    /// Defers ~1.5s so it lands AFTER the active-call dialler has finished
    /// dismissing.
    /// </summary>
    private async Task ShowOutboundCallFailedAlertAsync(string displayNumber, string body)
    {
        try
        {
            // The 1.5 s delay lets the active-call page finish dismissing, so the alert is not
            // attached to a page that is about to close.
            await Task.Delay(TimeSpan.FromMilliseconds(1500));
            await MainThread.InvokeOnMainThreadAsync(async () =>
            {
                try
                {
                    // The alert goes to the first window's page. With no window, for example while
                    // the app is in the background, it is silently skipped.
                    var page = Microsoft.Maui.Controls.Application.Current?.Windows.FirstOrDefault()?.Page;
                    if (page != null)
                    {
                        await page.DisplayAlert($"Couldn't call {displayNumber}", body, "OK");
                    }
                }
                catch (Exception alertEx)
                {
                    _logger?.LogWarning(alertEx, "[CallLifecycle] DisplayAlert threw while surfacing outbound call failure");
                }
            });
        }
        catch (Exception ex)
        {
            _logger?.LogWarning(ex, "[CallLifecycle] Failed to surface outbound call failure to user");
        }
    }
    
    private void OnSipCallFailed(object? sender, SipServiceCallEventArgs e)
    {
        try
        {
            _logger?.LogInformation("[CallLifecycle] SIP CallFailed event - CallId: {CallId}, Reason: {Reason}", 
                e.CallId, e.Reason ?? "Unknown");

            _ = TrackCallEventAsync(
                "call_failed",
                e.CallId,
                direction: e.Direction.ToString(),
                remoteParty: e.RemoteParty,
                reason: e.Reason);

            // Failures are also reported as non-critical errors, in addition to the call_failed
            // event above.
            _ = _analyticsService?.TrackErrorAsync(
                "call_failed",
                null,
                new Dictionary<string, object?>
                {
                    ["call_id"] = e.CallId,
                    ["direction"] = e.Direction.ToString(),
                    ["remote_party"] = e.RemoteParty,
                    ["reason"] = e.Reason
                },
                fatal: false);

            // Handle the failed call exactly like a normal end
            // This ensures proper cleanup, CallKit notification, and history recording
            OnSipCallEnded(sender, e);
        }
        catch (Exception ex)
        {
            _logger?.LogError(ex, "[CallLifecycle] Error handling call failed event");
        }
    }

    private void OnSipRegistrationStateChanged(object? sender, SipRegistrationStateChangedEventArgs e)
    {
        // Only act when registration has actually succeeded while one or more
        // Android push-backed calls are waiting for their SIP INVITE.
        if (e.Status != DataModels.Enums.SipRegistrationStatus.Registered)
            return;

        List<string> pendingCalls;
        lock (_voipLock)
        {
            if (_pendingAndroidPushCalls.Count == 0)
                return;
            // A snapshot is taken, so calls pushed after this registration are not timed out by
            // this check.
            pendingCalls = _pendingAndroidPushCalls.ToList();
        }

        _logger?.LogInformation(
            "[CallLifecycle] Registration succeeded for {Account} — scheduling phantom call check for {Count} pending push call(s) in {Timeout}s",
            e.AccountName, pendingCalls.Count, PhantomCallInviteTimeoutSeconds);

        _ = Task.Run(async () =>
        {
            // An Android push call whose INVITE has not come 10 s after registration is treated as
            // a phantom.
            await Task.Delay(TimeSpan.FromSeconds(PhantomCallInviteTimeoutSeconds));

            List<string> timedOut;
            lock (_voipLock)
            {
                // Only IDs still pending are cancelled. Those that got their INVITE, or were
                // cancelled by the server, were already removed from the set.
                timedOut = pendingCalls.Where(id => _pendingAndroidPushCalls.Contains(id)).ToList();
                foreach (var id in timedOut)
                {
                    _pendingAndroidPushCalls.Remove(id);
                    _pendingAndroidActions.Remove(id);
                    _pendingAndroidPushTimestamps.Remove(id);
                }
            }

            foreach (var callId in timedOut)
            {
                _logger?.LogWarning(
                    "[CallLifecycle] Phantom call detected for {CallId} — SIP INVITE never arrived {Timeout}s after registration. Cancelling phantom call.",
                    callId, PhantomCallInviteTimeoutSeconds);

                var handler = _phantomCallCancelHandler;
                if (handler != null)
                {
                    try { await handler(callId); }
                    catch (Exception ex) { _logger?.LogWarning(ex, "[CallLifecycle] Failed to cancel phantom call {CallId}", callId); }
                }
            }
        });
    }

    /// <summary>
    /// Pre-register a VoIP push call ID before PushKit fires.
    /// Registers the callId synchronously so OnSipIncomingCall's duplicate-check sees it
    /// before the 200ms grace period.
    /// </summary>
    public void PreRegisterVoipPushCall(string callId, string? callKitUuid = null)
    {
        // This runs synchronously so the pending entry exists before a racing INVITE arrives.
        // OnSipIncomingCall then skips its own CallKit report for this ID.
        lock (_voipLock)
        {
            _pendingVoipCalls[callId] = DateTime.UtcNow;
        }
        if (!string.IsNullOrEmpty(callKitUuid))
        {
            _callKitUuids[callId] = callKitUuid;
            _callKitUuidTimestamps[callId] = DateTime.UtcNow;
        }
        _logger?.LogInformation("[CallLifecycle] Pre-registered VoIP push call {CallId} (CallKit UUID: {UUID})", callId, callKitUuid ?? "(none)");
    }

    /// <summary>
    /// Handle iOS VoIP push notification (PushKit) for incoming SIP calls.
    /// Stores the CallKit UUID mapping, resolves the target account and registers it
    /// so the SIP INVITE can arrive.
    /// </summary>
    /// <param name="callId">Unique identifier for the incoming call</param>
    /// <param name="toUser">Destination username for the call</param>
    /// <param name="toDomain">Destination domain for the call</param>
    /// <param name="fromUser">Caller's username</param>
    /// <param name="fromDisplayName">Caller's display name (may be null if not provided)</param>
    /// <param name="callKitUuid">CallKit UUID of the reported call, used to end the CallKit call later.</param>
        public async Task HandleVoipPushAsync(string callId, string toUser, string toDomain,
            string fromUser, string? fromDisplayName = null, string? callKitUuid = null)
    {
        var startTime = DateTime.UtcNow;
        _ = TrackCallEventAsync(
            "ios_voip_push_received",
            callId,
            direction: "inbound",
            remoteParty: fromUser,
            source: "pushkit",
            extra: new Dictionary<string, object?>
            {
                ["to_user"] = toUser,
                ["to_domain"] = toDomain,
                ["from_display_name"] = fromDisplayName,
                ["callkit_uuid_present"] = !string.IsNullOrWhiteSpace(callKitUuid)
            });
        _logger?.LogInformation(
            "[CallLifecycle] Handling VoIP push for {CallId}: To {ToUser}@{ToDomain} From {FromUser} ({FromDisplay})",
            callId, toUser, toDomain, fromUser, fromDisplayName ?? "Unknown");

        // Store the pending call and CallKit UUID mapping FIRST, before any async operations.
        try
        {
            lock (_voipLock)
            {
                // An entry made by PreRegisterVoipPushCall keeps its earlier timestamp, so the 30
                // s stale checks count from the first sighting.
                if (!_pendingVoipCalls.ContainsKey(callId))
                {
                    _pendingVoipCalls[callId] = DateTime.UtcNow;
                }
            }

            // Store CallKit UUID mapping for ending calls later
            if (!string.IsNullOrEmpty(callKitUuid))
            {
                _callKitUuids[callId] = callKitUuid;
                _callKitUuidTimestamps[callId] = DateTime.UtcNow;
                _logger?.LogDebug("[CallLifecycle] Stored CallKit UUID mapping for VoIP push: {CallId} -> {UUID}",
                    callId, callKitUuid);
            }
            else
            {
                _logger?.LogWarning("[CallLifecycle] No CallKit UUID provided for VoIP push {CallId} - CallKit won't be notified when call ends", callId);
            }

            // Find matching SIP account
            var account = await FindAccountForIncomingCallAsync(toUser, toDomain);

            if (account == null)
            {
                // While protected storage is locked (device not unlocked since boot),
                // accounts can't be read, so the call can't be routed. Log the real cause.
                var storageLocked = !_protectedData.IsAvailable;

                if (storageLocked)
                {
                    _logger?.LogWarning(
                        "[CallLifecycle] Cannot handle VoIP push call {CallId} ({ToUser}@{ToDomain}): " +
                        "protected storage is locked, so accounts are unreadable. Treating as a missed " +
                        "call; accounts reload on unlock",
                        callId, toUser, toDomain);
                }
                else
                {
                    _logger?.LogWarning("[CallLifecycle] No account configured for VoIP push call {CallId} ({ToUser}@{ToDomain}) - canceling CallKit call",
                        callId, toUser, toDomain);
                }

                // Cancel the CallKit call since we can't handle it
                var endCallKitByUuidHandler = _endCallKitByUuidHandler;
                if (endCallKitByUuidHandler != null)
                {
                    // Without a stored UUID, the call ID itself is passed as the CallKit UUID.
                    var uuid = _callKitUuids.TryRemove(callId, out var existingUuid) ? existingUuid : callId;
                    try
                    {
                        await endCallKitByUuidHandler(
                            uuid,
                            storageLocked ? CallKitEndReason.Cancelled : CallKitEndReason.Unanswered);
                        _logger?.LogInformation(
                            "[CallLifecycle] Canceled CallKit call {CallId} ({Reason})",
                            callId,
                            storageLocked ? "storage locked — missed" : "no matching account");
                    }
                    catch (Exception ex)
                    {
                        _logger?.LogError(ex, "[CallLifecycle] Failed to end CallKit call {CallId}", callId);
                    }
                }
                else
                {
                    _logger?.LogWarning("[CallLifecycle] No CallKit end handler registered for {CallId} - cannot cancel call", callId);
                }

                // Remove from pending list
                lock (_voipLock)
                {
                    _pendingVoipCalls.Remove(callId);
                }

                return;
            }

            _logger?.LogInformation("[CallLifecycle] VoIP push {CallId} matched account '{AccountName}' (ID: {AccountId})",
                callId, account.AccountName, account.Id);

            // Check if SIP INVITE already arrived
            if (_sipService.GetCall(callId) != null)
            {
                _logger?.LogDebug("[CallLifecycle] SIP INVITE already arrived for {CallId} - skipping re-registration", callId);
            }
            else if (_sipService.HasActiveCallsForAccount(account.Id))
            {
                _logger?.LogInformation(
                    "[CallLifecycle] Skipping force re-register for {AccountName} — active call already in flight (push CallId: {CallId})",
                    account.AccountName, callId);
            }
            else
            {
                // Force a refresh only when the account is already registered.
                // Otherwise perform the full registration path.
                try
                {
                    // A forced refresh applies only to an account that is already registered. A
                    // failed or impossible refresh falls back to full registration.
                    var tryForceRefresh = false;
                    if (_sipService.RegisteredAccounts.Any(a => a.Id == account.Id))
                    {
                        tryForceRefresh = await _sipService.ForceReRegisterAccountAsync(account.Id);
                    }

                    if (!tryForceRefresh)
                    {
                        _logger?.LogInformation("[CallLifecycle] SIP engine not ready for force refresh on {CallId} - performing full registration for {AccountName}",
                            callId, account.AccountName);
                        await _sipService.RegisterAccountAsync(account);
                    }
                }
                catch (Exception ex)
                {
                    _logger?.LogError(ex, "[CallLifecycle] SIP re-registration error for VoIP push {CallId}", callId);
                    // The rethrow sends control to the outer catch, which ends the CallKit entry
                    // as Failed and drops the pending entry.
                    throw;
                }
            }

            var duration = (DateTime.UtcNow - startTime).TotalMilliseconds;
            _logger?.LogInformation("[CallLifecycle] VoIP push handling complete for {CallId} ({Duration}ms) - awaiting SIP INVITE",
                callId, duration);

            // Timeout: remove from pending list if SIP INVITE doesn't arrive within 30 seconds
            _ = Task.Run(async () =>
            {
                await Task.Delay(TimeSpan.FromSeconds(30));

                bool removed, wasPreAccepted;
                lock (_voipLock)
                {
                    removed = _pendingVoipCalls.Remove(callId);
                    // The pre-accept and pre-decline flags are dropped together with the pending
                    // entry, so an INVITE arriving much later is treated as a fresh incoming call.
                    wasPreAccepted = _preAcceptedCalls.Remove(callId);
                    _preDeclinedCalls.Remove(callId);
                }

                if (removed)
                {
                    _logger?.LogInformation("[CallLifecycle][{CallId}] VoIP push call timed out (no SIP INVITE in 30s, wasPreAccepted={PreAccepted}) - ending CallKit call", callId, wasPreAccepted);

                    // Clean up CallKit call since no actual call arrived.
                    var endCallKitByUuidHandler = _endCallKitByUuidHandler;
                    if (endCallKitByUuidHandler != null && _callKitUuids.TryRemove(callId, out var uuid))
                    {
                        // A call the user accepted but that never arrived shows as missed. With no
                        // user action it is cleaned up quietly.
                        var timeoutEndReason = wasPreAccepted
                            ? CallKitEndReason.Unanswered  // user accepted but no call — missed
                            : CallKitEndReason.Cancelled;  // no user action at all — silent cleanup
                        try
                        {
                            await endCallKitByUuidHandler(uuid, timeoutEndReason);
                        }
                        catch (Exception ex)
                        {
                            _logger?.LogWarning(ex, "[CallLifecycle] Failed to end timed-out CallKit call {CallId}", callId);
                        }
                    }
                    _callKitUuidTimestamps.TryRemove(callId, out _);
                }
            });
        }
        catch (Exception ex)
        {
            var duration = (DateTime.UtcNow - startTime).TotalMilliseconds;
            _logger?.LogError(ex, "[CallLifecycle] Error in VoIP push handler for {CallId} after {Duration}ms", callId, duration);

            // Emergency cancellation: attempt to end CallKit call so the call UI doesn't linger
            try
            {
                var endCallKitByUuidHandler = _endCallKitByUuidHandler;
                if (endCallKitByUuidHandler != null)
                {
                    var uuid = _callKitUuids.TryRemove(callId, out var existingUuid) ? existingUuid : callId;
                    await endCallKitByUuidHandler(uuid, CallKitEndReason.Failed);
                    _logger?.LogInformation("[CallLifecycle] Emergency CallKit cancellation succeeded for {CallId}", callId);
                }
                else
                {
                    _logger?.LogWarning("[CallLifecycle] No CallKit end handler for {CallId} - cannot cancel after error", callId);
                }
            }
            catch (Exception cancelEx)
            {
                _logger?.LogError(cancelEx, "[CallLifecycle] Emergency CallKit cancellation failed for {CallId}", callId);
            }

            // Remove from pending list
            lock (_voipLock)
            {
                _pendingVoipCalls.Remove(callId);
                _logger?.LogInformation("[CallLifecycle][{CallId}] Removed from pending calls after error", callId);
            }
        }
    }
    
    // ========== Helper Methods ==========
    
    private async Task<SipAccount?> FindAccountForIncomingCallAsync(string toUser, string toDomain)
        {
            try
            {
                // Ensure DB initialized (but don't throw - account matching can work on file-backed store)
                if (_dbInitializationService != null)
                {
                    var dbInitStartTime = DateTime.UtcNow;
                    try
                    {
                        // A failed database start is logged and not rethrown. Account lookup goes
                        // on against the account store.
                        await _dbInitializationService.EnsureInitializedAsync();
                        var dbWaitDuration = (DateTime.UtcNow - dbInitStartTime).TotalMilliseconds;
                        _logger?.LogDebug("[CallLifecycle] Database ready (waited {Duration}ms)", dbWaitDuration);
                    }
                    catch (Exception dbEx)
                    {
                        // Keep going and rely on the file-backed store for account matching.
                        _logger?.LogWarning(dbEx, "[CallLifecycle] Database unavailable — continuing to resolve the account from storage anyway");
                    }
                }
                
                var accounts = _sipService.GetRegisteredAccounts().ToList();
                
                // The account store is read only when nothing is registered; otherwise only
                // registered accounts are matched in memory.
                if (!accounts.Any() && _sipAccountService != null)
                {
                    accounts = (await _sipAccountService.GetAccountsAsync()).ToList();
                }
                
                // Try exact match in-memory first
                var match = accounts.FirstOrDefault(a => 
                    string.Equals(a.Username, toUser, StringComparison.OrdinalIgnoreCase) &&
                    string.Equals(a.Domain, toDomain, StringComparison.OrdinalIgnoreCase));

                // If no match, query the account store directly
                if (match == null && _sipAccountService != null)
                {
                    // The AOR lookup is the last resort for accounts that are not in the in-memory
                    // list.
                    match = await _sipAccountService.GetAccountByAorAsync(toUser, toDomain);
                }

                if (match != null)
                {
                    _logger?.LogDebug("[CallLifecycle] Found account: {AccountName} ({Username}@{Domain})",
                        match.AccountName, match.Username, match.Domain);
                }
                else if (!_protectedData.IsAvailable)
                {
                    // Device is in "Device not yet unlocked since boot", so no accounts load
                    // and this path can't resolve the call.
                    _logger?.LogWarning(
                        "[CallLifecycle] Cannot resolve {ToUser}@{ToDomain}: protected storage is locked " +
                        "(device not unlocked since boot) — accounts will reload once it unlocks",
                        toUser, toDomain);
                }
                else
                {
                    _logger?.LogWarning("[CallLifecycle] No matching account found for {ToUser}@{ToDomain}", toUser, toDomain);
                }

                return await Task.FromResult(match);
            }
            catch (Exception ex)
            {
                _logger?.LogError(ex, "[CallLifecycle] Error finding account for {ToUser}@{ToDomain}", toUser, toDomain);
                return null;
            }
        }
        
    private async Task WriteCallHistoryAsync(
        string callId,
        DateTime? startTime,
        DateTime? answerTime,
        Guid? accountId,
        string? accountName,
        string? remoteParty,
        CallDirection direction,
        string? displayName,
        string? endReason,
        Guid? systemCallId)
    {
        try
        {
            _logger?.LogDebug("[CallLifecycle] Writing call history for {CallId}, SystemCallId: {SystemCallId}", 
                callId, systemCallId?.ToString() ?? "null");

            // Calls without an account ID get no history row. Only analytics and logs record them.
            if (!accountId.HasValue)
            {
                _logger?.LogWarning("[CallLifecycle] Cannot write history for {CallId} - no account information", callId);
                return;
            }

            var endTime = DateTime.Now;

            // Determine if this was a missed call (call that was never answered)
            var isMissed = answerTime == null;

            // Create call record with SIP-level unique identifier
            var callRecord = new CallRecord
            {
                Id = Guid.NewGuid(),
                SystemCallId = systemCallId,
                AccountId = accountId.Value,
                AccountName = accountName ?? "Unknown",
                FromNumber = direction == CallDirection.Inbound ? remoteParty : (accountName ?? "Unknown"),
                FromName = direction == CallDirection.Inbound ? displayName : accountName,
                ToNumber = direction == CallDirection.Outbound ? remoteParty : (accountName ?? "Unknown"),
                ToName = direction == CallDirection.Outbound ? displayName : accountName,
                Direction = direction,
                StartTime = startTime ?? endTime,
                AnsweredTime = answerTime,
                EndTime = endTime,
                EndReason = ParseEndReason(endReason ?? "Unknown"),
                IsMissed = isMissed
            };

            // Persist call record
            bool saved = await _callStateService.AddCallRecordAsync(callRecord);

            _logger?.LogInformation("[CallLifecycle] Call {CallId} history saved - {Direction} call, SystemCallId: {SystemCallId}, Duration: {Duration}, Answered: {Answered}, Saved: {Saved}",
                callId, direction, systemCallId?.ToString() ?? "null", callRecord.Duration, answerTime != null, saved);
        }
        catch (Exception ex)
        {
            _logger?.LogError(ex, "[CallLifecycle] Error writing call history for {CallId}", callId);
        }
    }

    private CallEndReason ParseEndReason(string reason)
    {
        // Parse SIP end reason into CallEndReason enum
        // Common SIP reasons: Normal, Busy, Declined, No answer, Cancelled, etc.
        return reason.ToLower() switch
        {
            "normal" or "hangup" or "completed" => CallEndReason.UserHangup,
            "remote" or "remote hangup" => CallEndReason.RemoteHangup,
            "busy" => CallEndReason.Busy,
            "rejected" or "declined" => CallEndReason.Rejected,
            "no answer" or "timeout" => CallEndReason.NoAnswer,
            "cancelled" => CallEndReason.Cancelled,
            "network error" or "network" => CallEndReason.NetworkError,
            "media-failure" or "audio-failure" => CallEndReason.NetworkError,
            _ => CallEndReason.Unknown
        };
    }
    
    // ========== CallKit Integration ==========

    /// <summary>
    /// Register CallKit callback handlers.
    /// Provides reportIncomingCall for iOS CallKit integration and endCallKitByUuid for call termination.
    /// </summary>
    /// <param name="reportIncomingCall">
    /// Async handler that reports incoming calls to CallKit (iOS only).
    /// Parameters: (callId, remoteParty, displayName) -> returns CallKit UUID
    /// </param>
    /// <param name="endCallKitByUuid">
    /// Async handler that ends calls via CallKit (iOS only).
    /// Parameters: (callKitUuid, endReason) -> Task
    /// </param>
    /// <param name="wasCallEndedViaCallKit">
    /// Sync predicate that returns true when CallKit has already ended the call.
    /// When true, the duplicate endCallKitByUuid call is skipped.
    /// </param>
    public void RegisterCallKitHandlers(
        Func<string, string, string, Task<string?>> reportIncomingCall,
        Func<string, CallKitEndReason, Task> endCallKitByUuid,
        Func<string, bool>? wasCallEndedViaCallKit = null)
    {
        // Both CallKit handlers are required because the end handler is what makes stored UUIDs
        // useful. Calling this again replaces all three handlers.
        if (reportIncomingCall == null)
            throw new ArgumentNullException(nameof(reportIncomingCall));

        if (endCallKitByUuid == null)
            throw new ArgumentNullException(nameof(endCallKitByUuid));

        _reportIncomingCallHandler = reportIncomingCall;
        _endCallKitByUuidHandler = endCallKitByUuid;
        _wasCallEndedViaCallKitHandler = wasCallEndedViaCallKit;

        _logger?.LogInformation("[CallLifecycle] CallKit handlers registered - CallLifecycleService is now coordinating all CallKit interactions");
    }

    /// <summary>
    /// Register or update the CallKit UUID for a call without re-registering all handlers
    /// </summary>
    /// <param name="callId">The SIP call ID</param>
    /// <param name="callKitUuid">The CallKit UUID</param>
    public void RegisterCallKitUuid(string callId, string callKitUuid)
    {
        // Empty IDs or UUIDs are ignored with a warning, so no mapping is stored under an empty
        // key.
        if (string.IsNullOrEmpty(callId) || string.IsNullOrEmpty(callKitUuid))
        {
            _logger?.LogWarning("[CallLifecycle] RegisterCallKitUuid called with null/empty values - CallId: {CallId}, UUID: {UUID}", 
                callId, callKitUuid);
            return;
        }

        _callKitUuids[callId] = callKitUuid;
        _callKitUuidTimestamps[callId] = DateTime.UtcNow;

        _logger?.LogInformation("[CallLifecycle] CallKit UUID registered for outbound call: {CallId} -> {UUID}", 
            callId, callKitUuid);
    }

    /// <summary>
    /// Get the CallKit UUID for a call (if it exists)
    /// </summary>
    /// <param name="callId">The SIP call ID</param>
    /// <returns>The CallKit UUID or null if not found</returns>
    public string? GetCallKitUuid(string callId)
    {
        return _callKitUuids.TryGetValue(callId, out var uuid) ? uuid : null;
    }

    public void RegisterNativeCallStateHandler(
        string handlerName,
        Func<string, bool?, bool?, Task> updateHandler)
    {
        if (string.IsNullOrWhiteSpace(handlerName))
            throw new ArgumentException("Handler name is required.", nameof(handlerName));
        
        if (updateHandler == null)
            throw new ArgumentNullException(nameof(updateHandler));

        // Registering the same name again replaces the handler. The name also acts as the token
        // matched against the source in SyncNativeCallStateAsync.
        _nativeCallStateHandlers[handlerName] = updateHandler;
        _logger?.LogInformation("[CallLifecycle] Registered native call state handler: {HandlerName}", handlerName);
    }

    private void UpdateTrackedCallState(string callId, bool? muted = null, bool? onHold = null)
    {
        // Untracked calls are skipped. The mute and hold caches still hold the value and are
        // applied if a context is created later.
        if (!_calls.TryGetValue(callId, out var ctx))
        {
            return;
        }

        lock (_callLock)
        {
            if (muted.HasValue)
            {
                ctx.ViewModel.SetMuted(muted.Value);
            }

            if (onHold.HasValue)
            {
                ctx.ViewModel.SetOnHold(onHold.Value);
            }
        }
    }

    private void ApplyTrackedCallState(CallViewModel callViewModel)
    {
        if (_callMuteStates.TryGetValue(callViewModel.CallId, out var muted))
        {
            callViewModel.SetMuted(muted);
        }

        if (_callHoldStates.TryGetValue(callViewModel.CallId, out var onHold))
        {
            callViewModel.SetOnHold(onHold);
        }
    }

    private async Task SyncNativeCallStateAsync(
        string callId,
        string? source,
        bool? onHold = null,
        bool? muted = null)
    {
        if (_nativeCallStateHandlers.IsEmpty)
        {
            return;
        }

        foreach (var handler in _nativeCallStateHandlers)
        {
            // The match is a case-insensitive substring test. Example: a handler named "CallKit"
            // is skipped for source "CallKit" and for "CallKitDelegate", but it still runs for
            // "App".
            if (!string.IsNullOrWhiteSpace(source) &&
                source.Contains(handler.Key, StringComparison.OrdinalIgnoreCase))
            {
                continue;
            }

            try
            {
                // Handlers run one after another, and a failing handler is logged without stopping
                // the rest.
                await handler.Value(callId, onHold, muted);
            }
            catch (Exception ex)
            {
                _logger?.LogError(
                    ex,
                    "[CallLifecycle] Native call state sync failed - Handler: {HandlerName}, CallId: {CallId}",
                    handler.Key,
                    callId);
            }
        }
    }

    private Dictionary<string, object?> BuildCallAnalyticsParameters(
        string callId,
        string? direction = null,
        string? remoteParty = null,
        string? source = null,
        string? reason = null)
    {
        // The account fields come from the live context. Events tracked after the context is
        // removed, such as call_ended, carry null account fields.
        _calls.TryGetValue(callId, out var context);

        var parameters = new Dictionary<string, object?>
        {
            ["call_id"] = callId,
            ["account_id"] = context?.AccountId,
            ["account_name"] = context?.AccountName
        };

        if (!string.IsNullOrWhiteSpace(direction))
        {
            parameters["direction"] = direction;
        }

        if (!string.IsNullOrWhiteSpace(remoteParty))
        {
            parameters["remote_party"] = remoteParty;
        }

        if (!string.IsNullOrWhiteSpace(source))
        {
            parameters["source"] = source;
        }

        if (!string.IsNullOrWhiteSpace(reason))
        {
            parameters["reason"] = reason;
        }

        return parameters;
    }

    private Task TrackCallEventAsync(
        string eventName,
        string callId,
        string? direction = null,
        string? remoteParty = null,
        string? source = null,
        string? reason = null,
        IDictionary<string, object?>? extra = null)
    {
        if (_analyticsService == null)
        {
            return Task.CompletedTask;
        }

        var parameters = BuildCallAnalyticsParameters(callId, direction, remoteParty, source, reason);
        if (extra != null)
        {
            foreach (var pair in extra)
            {
                // Extra values override the base parameters when keys clash.
                parameters[pair.Key] = pair.Value;
            }
        }

        return _analyticsService.TrackEventAsync(eventName, parameters);
    }

    public void SetPhantomCallCancelHandler(Func<string, Task>? handler)
    {
        _phantomCallCancelHandler = handler;
        _logger?.LogInformation("[CallLifecycle] Phantom call cancel handler registered");
    }

    public void NotifyCancelledPushCall(string callId)
    {
        bool wasPending;
        lock (_voipLock)
        {
            wasPending = _pendingAndroidPushCalls.Remove(callId);
            _pendingAndroidActions.Remove(callId);
            _pendingAndroidPushTimestamps.Remove(callId);
        }

        // Also handle calls that already have an active context — the server sent call_cancelled
        // while SIP events may still be in-flight.
        var hasActiveContext = _calls.ContainsKey(callId);

        if (!wasPending && !hasActiveContext)
        {
            _logger?.LogInformation(
                "[CallLifecycle] call_cancelled push for unknown call {CallId} — no pending push or active context, ignoring",
                callId);
            return;
        }

        _logger?.LogInformation(
            "[CallLifecycle] call_cancelled push received for {CallId} — wasPending={WasPending}, hasActiveContext={HasActiveContext}",
            callId, wasPending, hasActiveContext);

        var handler = _phantomCallCancelHandler;
        if (handler != null)
        {
            _ = Task.Run(async () =>
            {
                try { await handler(callId); }
                catch (Exception ex)
                {
                    _logger?.LogWarning(ex, "[CallLifecycle] Failed to dismiss Telecom UI for cancelled call {CallId}", callId);
                }
            });
        }

        // If the SIP call context exists, run the call-ended path so the UI navigates away
        // and subscribers are notified.
        if (hasActiveContext && _calls.TryGetValue(callId, out var ctx))
        {
            // The event is synthesized as Inbound with reason "cancelled-by-server", so the end
            // runs the normal path. That reason contains "cancel", so no failure alert is shown.
            var args = new SipServiceCallEventArgs(
                callId,
                ctx.ViewModel?.Number ?? string.Empty,
                CallDirection.Inbound,
                "cancelled-by-server",
                ctx.ViewModel?.DisplayName,
                ctx.AccountId,
                ctx.AccountName);
            OnSipCallEnded(this, args);
        }
    }

    /// <summary>
    /// Clean up stale CallKit UUID mappings to prevent memory leaks
    /// CallKit UUIDs can leak if:
    /// - CallKit's endCall doesn't fire properly
    /// - App crashes or is killed before cleanup
    /// - SIP disconnect happens without CallKit notification
    /// </summary>
        private void CleanupStaleCallKitUuids(object? state)
        {
            try
            {
                var now = DateTime.UtcNow;
                var maxAge = TimeSpan.FromMinutes(CallKitUuidMaxAgeMinutes);

                // First pass: remove UUID mappings older than the maximum age
                var staleKeys = new List<string>();
                foreach (var kvp in _callKitUuidTimestamps)
                {
                    if (now - kvp.Value > maxAge)
                    {
                        staleKeys.Add(kvp.Key);
                    }
                }

                foreach (var key in staleKeys)
                {
                    // When the timestamp vanished between the two passes, the logged age falls
                    // back to the maximum age.
                    var age = _callKitUuidTimestamps.TryGetValue(key, out var ts) ? now - ts : maxAge;
                    if (_callKitUuids.TryRemove(key, out var uuid))
                    {
                        _callKitUuidTimestamps.TryRemove(key, out _);
                        _logger?.LogInformation("[CallLifecycle] Cleaned up stale CallKit UUID: {CallId} -> {UUID} (age: {Age})",
                            key, uuid, age);
                    }
                }

                if (staleKeys.Count > 0)
                {
                    _logger?.LogInformation("[CallLifecycle] Cleanup completed - removed {Count} stale UUID(s)", staleKeys.Count);
                }

                // Second pass: end stale pending VoIP push calls (no SIP INVITE received within timeout)
                // This catches the edge case where PushKit fires but SIP never delivers the INVITE.
                List<(string CallId, string? Uuid, bool WasPreAccepted)> stalePendingCalls;
                lock (_voipLock)
                {
                    // The UUID and pre-accept flag are captured under the lock before the pending
                    // entries are removed, because removal drops the pre-accept flag.
                    stalePendingCalls = _pendingVoipCalls
                        .Where(kvp => now - kvp.Value > TimeSpan.FromSeconds(30))
                        .Select(kvp => (CallId: kvp.Key, Uuid: _callKitUuids.TryGetValue(kvp.Key, out var u) ? u : null, WasPreAccepted: _preAcceptedCalls.Contains(kvp.Key)))
                        .ToList();

                    foreach (var (staleCallId, _, _) in stalePendingCalls)
                    {
                        _pendingVoipCalls.Remove(staleCallId);
                        _preDeclinedCalls.Remove(staleCallId);
                        _preAcceptedCalls.Remove(staleCallId);
                    }
                }

                if (stalePendingCalls.Count > 0)
                {
                    var handler = _endCallKitByUuidHandler;
                    foreach (var (staleCallId, staleUuid, wasPreAccepted) in stalePendingCalls)
                    {
                        var endReason = wasPreAccepted
                            ? CallKitEndReason.Unanswered  // user accepted → missed call
                            : CallKitEndReason.Cancelled;  // no user action → silent cleanup
                        _logger?.LogInformation("[CallLifecycle] Ending stale VoIP push call {CallId} (no SIP INVITE received within 30s, wasPreAccepted={PreAccepted}, reason={Reason})",
                            staleCallId, wasPreAccepted, endReason);

                        if (handler != null && !string.IsNullOrEmpty(staleUuid))
                        {
                            try
                            {
                                // The end task is not awaited, so the try only catches synchronous
                                // throws; later failures of that task go unobserved.
                                _ = handler(staleUuid, endReason);
                            }
                            catch (Exception ex)
                            {
                                _logger?.LogWarning(ex, "[CallLifecycle] Failed to end stale CallKit call {CallId}", staleCallId);
                            }
                        }

                        // The UUID mapping is dropped even when no handler or UUID was available,
                        // so the entry is not processed again on the next tick.
                        _callKitUuids.TryRemove(staleCallId, out _);
                        _callKitUuidTimestamps.TryRemove(staleCallId, out _);
                    }

                    _logger?.LogInformation("[CallLifecycle] Cleanup completed - ended {Count} stale VoIP push call(s)", stalePendingCalls.Count);
                }

                // Third pass: evict Android push-backed call IDs that never
                // received a SIP INVITE within a longer TTL.
                List<string> staleAndroidPushes;
                lock (_voipLock)
                {
                    // Android push calls get a 2-minute TTL. This is longer than the 10 s check
                    // that runs after registration, and it covers pushes where registration never
                    // succeeded.
                    var staleAndroidTimeout = TimeSpan.FromMinutes(2); // 2-minute TTL for Android push calls without INVITE
                    staleAndroidPushes = _pendingAndroidPushTimestamps
                        .Where(kvp => now - kvp.Value > staleAndroidTimeout)
                        .Select(kvp => kvp.Key)
                        .ToList();

                    foreach (var id in staleAndroidPushes)
                    {
                        _pendingAndroidPushCalls.Remove(id);
                        _pendingAndroidActions.Remove(id);
                        _pendingAndroidPushTimestamps.Remove(id);
                    }
                }

                if (staleAndroidPushes.Count > 0)
                {
                    _logger?.LogInformation("[CallLifecycle] Cleanup completed - removing {Count} stale Android push call(s) (2-minute TTL elapsed without SIP INVITE)", staleAndroidPushes.Count);

                    var staleHandler = _phantomCallCancelHandler;
                    if (staleHandler != null)
                    {
                        foreach (var staleCallId in staleAndroidPushes)
                        {
                            _logger?.LogWarning("[CallLifecycle] Cancelling stale phantom call {CallId} via platform handler", staleCallId);
                            try
                            {
                                // Not awaited, like the CallKit end above, so only synchronous
                                // throws are caught here.
                                _ = staleHandler(staleCallId);
                            }
                            catch (Exception ex)
                            {
                                _logger?.LogWarning(ex, "[CallLifecycle] Failed to cancel stale phantom call {CallId}", staleCallId);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                _logger?.LogError(ex, "[CallLifecycle] Error during CallKit UUID cleanup");
            }
        }

        /// <summary>
        /// Pause the CallKit cleanup timer. Call this when the app enters the background
        /// to save CPU cycles and reduce battery usage.
        /// </summary>
        public void PauseCleanupTimer()
        {
            // While paused, stale UUIDs and pending pushes are not swept. The 30 s VoIP timeout
            // task in HandleVoipPushAsync still runs.
            _cleanupTimer?.Change(Timeout.Infinite, Timeout.Infinite);
            _logger?.LogInformation("[CallLifecycle] Cleanup timer paused for background");
        }

        /// <summary>
        /// Resume the CallKit cleanup timer. Call this when the app returns to the foreground.
        /// </summary>
        public void ResumeCleanupTimer()
        {
            // Resuming waits a full interval, 60 s, before the first sweep.
            _cleanupTimer?.Change(CallKitUuidCleanupIntervalMs, CallKitUuidCleanupIntervalMs);
            _logger?.LogInformation("[CallLifecycle] Cleanup timer resumed");
        }

        public void Dispose()
        {
            // The timer is stopped before unsubscribing, so no sweep starts during teardown. A
            // timer callback already running may still finish.
            _cleanupTimer?.Dispose();
            _cleanupTimer = null;

            _sipService.IncomingCall -= OnSipIncomingCall;
            _sipService.CallStarted -= OnSipCallStarted;
            _sipService.RegistrationStateChangedEvent -= OnSipRegistrationStateChanged;
            _sipService.CallAnswered -= OnSipCallAnswered;
            _sipService.CallEnded -= OnSipCallEnded;
            _sipService.CallFailed -= OnSipCallFailed;

            _logger?.LogInformation("[CallLifecycle] Service disposed");
        }

    // Internal: Context for tracking an active call
    private class CallContext
    {
        public CallViewModel ViewModel { get; set; } = null!;
        public DateTime? StartTime { get; set; }
        public DateTime? AnswerTime { get; set; }
        public Guid? AccountId { get; set; }
        public string? AccountName { get; set; }
        /// <summary>
        /// IsEnding is set by EndCallAsync. IsProcessingEnd is set by OnSipCallEnded. Both are
        /// written under _callLock, and either one marks the call as inactive for mute, speaker and
        /// snapshots.
        /// </summary>
        public bool IsEnding { get; set; }
        public bool IsProcessingEnd { get; set; }
    }
}
