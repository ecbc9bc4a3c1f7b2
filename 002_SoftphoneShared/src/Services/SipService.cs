/*
 * Keeps one WSS SIP engine per account id and a table of the calls those engines carry, and turns
 * engine callbacks into this service's own call and registration events. RegisterAccountAsync
 * builds or reuses a line behind a one-slot semaphore, then registers outside it, counts failures
 * for the backoff and stores every status change through the account service. Handlers wired in
 * CreateLine add incoming calls to the table, and the call-state handler raises answered, ended or
 * failed events and removes ended calls. Idle accounts are dropped by a delayed task that any new
 * use of the account cancels. Call actions look the call up by id and report errors as false
 * instead of throwing.
 */
using System.Collections.Concurrent;
using DataModels.ApiModels.SoftPhone;
using DataModels.Enums;
using Microsoft.Extensions.Logging;
using Softphone.Shared.Models;
using Softphone.Shared.Services.Codecs;
using Softphone.Shared.Services.Interfaces;
using Softphone.Shared.Services.Rtp;
using Softphone.Shared.Services.Sip;
using CallDirection = DataModels.ApiModels.SoftPhone.CallDirection;

namespace Softphone.Shared.Services;

/// <summary>
/// Event args for call-related events
/// </summary>
public class SipServiceCallEventArgs : EventArgs
{
    public string CallId { get; }
    public string RemoteParty { get; }
    public CallDirection Direction { get; }
    public string? DisplayName { get; }
    public string? Reason { get; }
    public Guid? AccountId { get; }
    public string? AccountName { get; }

    /// <summary>Server-side call ID for API logging (null if not yet known or failed)</summary>
    public Guid? SystemCallId { get; }

    /// <summary>Custom X-* headers received with the incoming INVITE (null when not applicable)</summary>
    public IReadOnlyDictionary<string, string>? CustomHeaders { get; }

    /// <summary>
    /// All arguments after direction are optional and stay null when omitted; within SipService
    /// only the incoming-call event passes customHeaders.
    /// </summary>
    public SipServiceCallEventArgs(string callId, string remoteParty, CallDirection direction,
        string? reason = null, string? displayName = null, Guid? accountId = null,
        string? accountName = null, Guid? systemCallId = null,
        IReadOnlyDictionary<string, string>? customHeaders = null)
    {
        CallId = callId;
        RemoteParty = remoteParty;
        Direction = direction;
        Reason = reason;
        DisplayName = displayName;
        AccountId = accountId;
        AccountName = accountName;
        SystemCallId = systemCallId;
        CustomHeaders = customHeaders;
    }
}

/// <summary>
/// Event args for MWI (message waiting indicator) events
/// </summary>
public class SipServiceMwiEventArgs : EventArgs
{
    public bool HasMessages { get; }
    public int NewMessages { get; }
    public int OldMessages { get; }
    public string? Account { get; }

    /// <summary>
    /// HasMessages is taken as given and is not derived from the two counts here.
    /// </summary>
    public SipServiceMwiEventArgs(bool hasMessages, int newMessages, int oldMessages, string? account = null)
    {
        HasMessages = hasMessages;
        NewMessages = newMessages;
        OldMessages = oldMessages;
        Account = account;
    }
}

/// <summary>
/// The app's SIP layer: one <see cref="WssSipEngine"/> per registered account, the calls they
/// carry (keyed by call id) and the events the call lifecycle and the view models follow.
/// Registration state and voicemail counts are written back to <see cref="ISipAccountService"/>.
/// It is also the microphone mute of the calls: each engine's audio adapter holds its own.
/// </summary>
public class SipService : IAudioMuteController, IDisposable
{
    /// <summary>How long an idle account stays registered after its last call or screen.</summary>
    private static readonly TimeSpan UnregisterGracePeriod = TimeSpan.FromSeconds(60);
    /// <summary>
    /// Ceiling, in seconds, for the doubling delay computed by GetRegistrationBackoff.
    /// </summary>
    private const int MaxRegistrationBackoffSeconds = 300;

    private readonly ISipAccountService _accountService;
    private readonly ITokenManager? _tokenManager;
    private readonly WssSipConnectionPool _connectionPool;
    private readonly IceServerProvider _iceServerProvider;
    private readonly ICodecRegistry _codecRegistry;
    private readonly IAudioService? _audioService;
    private readonly ILoggerFactory? _loggerFactory;
    private readonly ILogger<SipService>? _logger;

    /// <summary>
    /// Per-account state: the engine, the latest account snapshot (replaced on each registration),
    /// the failure count behind the backoff, and the pending grace-period unregister.
    /// </summary>
    private sealed class AccountLine
    {
        public required SipAccount Account { get; set; }
        public required WssSipEngine Engine { get; init; }
        public int ConsecutiveFailures { get; set; }
        /// <summary>
        /// A field rather than a property so Interlocked.Exchange can take it by ref; each swap
        /// cancels the source it replaces, so a new schedule or any new use of the account stops
        /// the older timer.
        /// </summary>
        public CancellationTokenSource? PendingUnregister;
    }

    /// <summary>
    /// Kept beside each call so later state events, which carry only the id and state, can still be
    /// raised with the remote party, direction and caller name.
    /// </summary>
    private sealed class CallEntry
    {
        public required ICall Call { get; init; }
        public required Guid AccountId { get; init; }
        public required CallDirection Direction { get; init; }
        public required string RemoteParty { get; init; }
        public string? DisplayName { get; init; }
        /// <summary>
        /// Set on the first Answered state; it keeps CallAnswered to one raise per call and lets
        /// the Ended branch tell a failed outbound call from a finished one.
        /// </summary>
        public bool WasAnswered { get; set; }
    }

    /// <summary>
    /// Concurrent maps because engine callbacks, background warm-ups and grace-period tasks read
    /// and change them alongside the caller's thread.
    /// </summary>
    private readonly ConcurrentDictionary<Guid, AccountLine> _lines = new();
    private readonly ConcurrentDictionary<string, CallEntry> _calls = new();
    /// <summary>
    /// Guards only the lookup, removal and creation of lines in RegisterAccountAsync; the engine's
    /// RegisterAsync runs after the release, so the gate is not held across the network round trip.
    /// </summary>
    private readonly SemaphoreSlim _registerGate = new(1, 1);

    public SipService(
        ISipAccountService accountService,
        WssSipConnectionPool connectionPool,
        IceServerProvider iceServerProvider,
        ICodecRegistry codecRegistry,
        IAudioService? audioService = null,
        ILoggerFactory? loggerFactory = null,
        ITokenManager? tokenManager = null)
    {
        _tokenManager = tokenManager;
        _accountService = accountService;
        _connectionPool = connectionPool;
        _iceServerProvider = iceServerProvider;
        _codecRegistry = codecRegistry;
        _audioService = audioService;
        _loggerFactory = loggerFactory;
        // Null when no factory is given; every log call uses the null-conditional operator.
        _logger = loggerFactory?.CreateLogger<SipService>();
    }

    public event EventHandler<SipServiceCallEventArgs>? IncomingCall;
    public event EventHandler<SipServiceCallEventArgs>? CallStarted;
    public event EventHandler<SipServiceCallEventArgs>? CallAnswered;
    public event EventHandler<SipServiceCallEventArgs>? CallEnded;
    public event EventHandler<SipServiceCallEventArgs>? CallFailed;
    public event EventHandler<SipRegistrationStateChangedEventArgs>? RegistrationStateChangedEvent;

    /// <summary>The calls in progress, by call id.</summary>
    public IReadOnlyDictionary<string, ICall> ActiveCalls => _calls.ToDictionary(c => c.Key, c => c.Value.Call);

    /// <summary>The accounts registered now.</summary>
    public IReadOnlyList<SipAccount> RegisteredAccounts =>
        _lines.Values.Where(l => l.Engine.IsRegistered).Select(l => l.Account).ToList();

    public IEnumerable<SipAccount> GetRegisteredAccounts() => RegisteredAccounts;

    /// <summary>The default account when it is registered, else the first registered one.</summary>
    public SipAccount? CurrentAccount
    {
        get
        {
            // Read once so the default-account search and the fallback see the same list.
            var registered = RegisteredAccounts;
            return registered.FirstOrDefault(a => a.IsDefault) ?? registered.FirstOrDefault();
        }
    }

    public bool IsRegistered => _lines.Values.Any(l => l.Engine.IsRegistered);

    public ICall? GetCall(string callId) => _calls.TryGetValue(callId, out var entry) ? entry.Call : null;

    public bool HasActiveCallsForAccount(Guid accountId) => _calls.Values.Any(c => c.AccountId == accountId);

    /// <summary>
    /// True only when at least one attempt failed and the engine is not registered now; an account
    /// with no line counts as not failed.
    /// </summary>
    public bool HasRegistrationFailed(Guid accountId) =>
        _lines.TryGetValue(accountId, out var line) && line.ConsecutiveFailures > 0 && !line.Engine.IsRegistered;

    /// <summary>Seconds to wait before retrying a failed account: 5, 10, 20 ... up to 5 minutes.</summary>
    public int GetRegistrationBackoff(Guid accountId)
    {
        // No line means zero failures and so zero wait.
        var failures = _lines.TryGetValue(accountId, out var line) ? line.ConsecutiveFailures : 0;
        // 5 × 2^(failures − 1), capped: 1 failure gives 5 s, 3 give 20 s, 7 give 320 which is cut
        // to 300; the inner Min stops the power at 2^10.
        return failures <= 0 ? 0 : (int)Math.Min(MaxRegistrationBackoffSeconds, 5 * Math.Pow(2, Math.Min(failures - 1, 10)));
    }

    // ---- Registration -------------------------------------------------------

    /// <summary>
    /// Registers the account over WSS (after refreshing its endpoints from the SIP domain
    /// lookup) and subscribes to its voicemail counts. True when the server accepted it.
    /// </summary>
    public async Task<bool> RegisterAccountAsync(SipAccount account, CancellationToken cancellationToken = default)
    {
        // Done first, so a grace-period timer that is due does not unregister the line this call
        // is about to use.
        CancelPendingUnregister(account.Id);
        // A cancelled token throws here to the caller; only the engine's RegisterAsync below has
        // its cancellation turned into false.
        await _registerGate.WaitAsync(cancellationToken).ConfigureAwait(false);
        AccountLine line;
        try
        {
            // An already registered line returns true at once, without refreshing endpoints or
            // raising a status event.
            if (_lines.TryGetValue(account.Id, out var existing) && existing.Engine.IsRegistered)
            {
                return true;
            }

            await _accountService.EnsureEndpointsAsync(account.Id, cancellationToken).ConfigureAwait(false);
            // Endpoints are refreshed first, then the account is read back so the refreshed data
            // is used; the passed-in account is the fallback when the store has none.
            var stored = await _accountService.GetAccountAsync(account.Id).ConfigureAwait(false) ?? account;

            if (existing is not null && existing.Account.Endpoints.Count == 0)
            {
                // An engine built before the endpoints were known cannot register; start afresh.
                _lines.TryRemove(account.Id, out _);
                // Removed from the map before it is disposed; a new line is built from the
                // refreshed account just below.
                existing.Engine.Dispose();
                existing = null;
            }
            line = existing ?? CreateLine(stored);
            // Event handlers read line.Account, so swapping in the stored copy makes later events
            // report the current data.
            line.Account = stored;
            _lines[account.Id] = line;
        }
        finally
        {
            _registerGate.Release();
        }

        var acc = line.Account;
        acc.LastRegistrationAttempt = DateTime.UtcNow;
        // Raises RegistrationStateChangedEvent with Registering before the network attempt starts.
        await SetStatusAsync(acc, SipRegistrationStatus.Registering).ConfigureAwait(false);

        bool registered;
        try
        {
            // A cancelled attempt counts as a failure and adds to the backoff instead of throwing.
            registered = await line.Engine.RegisterAsync(acc.Username, acc.Password, acc.Domain,
                acc.OutboundDisplayName, null, null, cancellationToken).ConfigureAwait(false);
        }
        catch (OperationCanceledException)
        {
            registered = false;
        }

        if (registered)
        {
            // Success clears the backoff, so GetRegistrationBackoff returns 0 and
            // HasRegistrationFailed false.
            line.ConsecutiveFailures = 0;
            // The portal's extension token (voicemail, history, CRM) comes with the registration, as in
            // SipAccountService.RegisterAccountAsync; an off-net account has no portal account.
            if (_tokenManager != null && acc.IsOnNet != false && await _tokenManager.GetExtensionTokenAsync(acc.Id).ConfigureAwait(false) == null)
                await _tokenManager.ReauthenticateExtensionAsync(acc.Id).ConfigureAwait(false);
            // The voicemail subscription is made only after the server accepted the registration.
            if (acc.MwiSubscribeEnabled)
            {
                await line.Engine.SubscribeToMessageSummaryAsync(acc.MwiSubscribeUriOverride).ConfigureAwait(false);
            }
        }
        else
        {
            line.ConsecutiveFailures++;
            // The engine's state callback may already have stored Failed with its own error;
            // skipping here avoids a second Failed event. The fallback text is used only when no
            // error was recorded.
            if (acc.RegistrationStatus != SipRegistrationStatus.Failed)
            {
                await SetStatusAsync(acc, SipRegistrationStatus.Failed, acc.LastError ?? "Registration timed out").ConfigureAwait(false);
            }
        }
        _logger?.LogInformation("[SIP] Register {Account}: {Result}", acc.AccountName, registered);
        return registered;
    }

    /// <summary>Tears down and rebuilds the account's connection, then registers again.</summary>
    public async Task<bool> ForceReRegisterAccountAsync(Guid accountId)
    {
        // A registered line only refreshes its registration on the existing engine; otherwise a
        // full registration runs with the line's account or the stored one, and false is returned
        // when neither exists.
        CancelPendingUnregister(accountId);
        if (_lines.TryGetValue(accountId, out var line) && line.Engine.IsRegistered)
        {
            return await line.Engine.ForceRefreshRegistrationAsync().ConfigureAwait(false);
        }
        var account = line?.Account ?? await _accountService.GetAccountAsync(accountId).ConfigureAwait(false);
        return account is not null && await RegisterAccountAsync(account).ConfigureAwait(false);
    }

    public async Task<bool> UnregisterAccountAsync(Guid accountId)
    {
        CancelPendingUnregister(accountId);
        // The line leaves the map first, so calls and registered-account lists no longer see it
        // while the unregister runs; false means there was no line.
        if (!_lines.TryRemove(accountId, out var line)) return false;
        await SetStatusAsync(line.Account, SipRegistrationStatus.Unregistering).ConfigureAwait(false);
        try { await line.Engine.UnregisterAsync().ConfigureAwait(false); }
        catch (Exception ex) { _logger?.LogWarning(ex, "[SIP] Unregister of {Account} failed", line.Account.AccountName); }
        // Disposed even when the unregister request threw.
        line.Engine.Dispose();
        return true;
    }

    /// <summary>Starts registering the account in the background when it is not registered yet.</summary>
    public void WarmUpAccount(SipAccount account)
    {
        CancelPendingUnregister(account.Id);
        // Returns at once; the registration runs on the thread pool and any error is only logged.
        if (_lines.TryGetValue(account.Id, out var line) && line.Engine.IsRegistered) return;
        _ = Task.Run(async () =>
        {
            try { await RegisterAccountAsync(account).ConfigureAwait(false); }
            catch (Exception ex) { _logger?.LogWarning(ex, "[SIP] Warm-up of {Account} failed", account.AccountName); }
        });
    }

    /// <summary>
    /// Unregisters the account once the grace period passes, unless it is used again (a call,
    /// a registration or a warm-up) or still has calls by then.
    /// </summary>
    public void ScheduleUnregisterAfterGracePeriod(Guid accountId)
    {
        // With no line there is nothing to schedule.
        if (!_lines.TryGetValue(accountId, out var line)) return;
        var cts = new CancellationTokenSource();
        Interlocked.Exchange(ref line.PendingUnregister, cts)?.Cancel();
        _ = Task.Run(async () =>
        {
            try
            {
                // The 60-second wait; a cancel from any new use lands in the empty catch and ends
                // the task quietly.
                await Task.Delay(UnregisterGracePeriod, cts.Token).ConfigureAwait(false);
                // An account still carrying calls stays registered, and nothing reschedules it
                // here.
                if (HasActiveCallsForAccount(accountId)) return;
                _logger?.LogInformation("[SIP] Grace period over — unregistering {Account}", line.Account.AccountName);
                // UnregisterAccountAsync cancels the pending source, which is this task's own and
                // has already done its waiting.
                await UnregisterAccountAsync(accountId).ConfigureAwait(false);
            }
            catch (OperationCanceledException) { }
            catch (Exception ex) { _logger?.LogWarning(ex, "[SIP] Scheduled unregister failed"); }
        });
    }

    private void CancelPendingUnregister(Guid accountId)
    {
        if (_lines.TryGetValue(accountId, out var line))
        {
            // Swapping in null clears the field so a later cancel does not reach a finished
            // source.
            Interlocked.Exchange(ref line.PendingUnregister, null)?.Cancel();
        }
    }

    private AccountLine CreateLine(SipAccount account)
    {
        var engine = new WssSipEngine(account, _connectionPool, _iceServerProvider, _codecRegistry, _audioService, _loggerFactory);
        var line = new AccountLine { Account = account, Engine = engine };
        // Each handler captures this line; the registration-state task is discarded, and
        // SetStatusAsync logs store errors itself.
        engine.RegistrationStateChanged += (_, state) => _ = OnEngineRegistrationStateAsync(line, state);
        // The last engine error is kept on the account and becomes the failure text in
        // RegisterAccountAsync and OnEngineRegistrationStateAsync.
        engine.Error += (_, message) => line.Account.LastError = message;
        engine.IncomingCall += (_, e) => OnEngineIncomingCall(line, e);
        engine.CallStateChanged += (_, e) => OnEngineCallState(line, e);
        // Voicemail counts go to the account service stamped with the current UTC time; the
        // returned task is not awaited.
        engine.MessageWaitingIndicator += (_, e) =>
            _ = _accountService.RecordMwiUpdateAsync(line.Account.Id, e.NewMessages, e.OldMessages, DateTime.UtcNow);
        return line;
    }

    private Task OnEngineRegistrationStateAsync(AccountLine line, string state)
    {
        // Only the exact texts Registered and Failed map to those statuses; any other state text
        // becomes Unregistered.
        var status = state switch
        {
            "Registered" => SipRegistrationStatus.Registered,
            "Failed" => SipRegistrationStatus.Failed,
            _ => SipRegistrationStatus.Unregistered
        };
        if (status == SipRegistrationStatus.Registered) line.Account.LastRegistered = DateTime.UtcNow;
        // An error is passed only with Failed, so any other status clears the stored error.
        return SetStatusAsync(line.Account, status, status == SipRegistrationStatus.Failed ? line.Account.LastError : null);
    }

    private async Task SetStatusAsync(SipAccount account, SipRegistrationStatus status, string? error = null)
    {
        // The in-memory account changes first, so readers and event listeners see the new status
        // even when storing it fails; the event is raised after the store attempt.
        account.RegistrationStatus = status;
        account.RegistrationError = error;
        try { await _accountService.UpdateRegistrationStatusAsync(account.Id, status, error).ConfigureAwait(false); }
        catch (Exception ex) { _logger?.LogWarning(ex, "[SIP] Storing registration status failed"); }
        RegistrationStateChangedEvent?.Invoke(this, new SipRegistrationStateChangedEventArgs(account.Id, account.AccountName, status, error));
    }

    public bool IsMuted { get; private set; }

    public async Task SetMutedAsync(bool muted)
    {
        // The flag is kept here and pushed to each current engine that exposes a mute controller;
        // lines created later are not reached by this loop.
        IsMuted = muted;
        foreach (var line in _lines.Values)
        {
            if (line.Engine.AudioMuteController is { } mute) await mute.SetMutedAsync(muted).ConfigureAwait(false);
        }
    }

    // ---- Calls --------------------------------------------------------------

    /// <summary>
    /// Calls <paramref name="destination"/> from the given account (else the current one).
    /// Returns the call id, or null when no registered account can place it.
    /// </summary>
    public async Task<string?> MakeCallAsync(string destination, Guid? accountId = null, string? existingCallKitUuid = null)
    {
        // An explicit account id must be among the registered accounts; without one the current
        // account is used.
        var account = accountId.HasValue
            ? RegisteredAccounts.FirstOrDefault(a => a.Id == accountId.Value)
            : CurrentAccount;
        // A registered account whose line was removed in the meantime also ends in null.
        if (account is null || !_lines.TryGetValue(account.Id, out var line))
        {
            _logger?.LogWarning("[SIP] No registered account to call {Destination} from", destination);
            return null;
        }
        CancelPendingUnregister(account.Id);

        // State events the engine raises before the call is added to the table are dropped by
        // OnEngineCallState, because the id is not known yet.
        var call = await line.Engine.MakeCallAsync(destination).ConfigureAwait(false);
        // The call id keys the table; an existing entry with the same id is replaced.
        _calls[call.CallId] = new CallEntry { Call = call, AccountId = account.Id, Direction = CallDirection.Outbound, RemoteParty = destination };
        CallStarted?.Invoke(this, new SipServiceCallEventArgs(call.CallId, destination, CallDirection.Outbound,
            accountId: account.Id, accountName: account.AccountName));
        // The answer may have come before the call was tracked.
        if (call.State != SipEngineCallState.Calling)
        {
            // Replays the state the call reached before tracking, e.g. Answered raises
            // CallAnswered now, and Ended raises the end event and removes the call again.
            OnEngineCallState(line, new SipEngineCallStateEventArgs(call.CallId, call.State));
        }
        return call.CallId;
    }

    private void OnEngineIncomingCall(AccountLine line, SipEngineIncomingCallEventArgs e)
    {
        // A ringing call counts as use, so a pending idle unregister of this account is cancelled.
        CancelPendingUnregister(line.Account.Id);
        _calls[e.Call.CallId] = new CallEntry
        {
            Call = e.Call,
            AccountId = line.Account.Id,
            Direction = CallDirection.Inbound,
            RemoteParty = e.RemoteNumber,
            DisplayName = e.CallerName
        };
        // Raised after the entry is stored, so a handler can answer or reject by call id straight
        // away.
        IncomingCall?.Invoke(this, new SipServiceCallEventArgs(e.Call.CallId, e.RemoteNumber, CallDirection.Inbound,
            displayName: e.CallerName, accountId: line.Account.Id, accountName: line.Account.AccountName,
            customHeaders: e.CustomHeaders));
    }

    private void OnEngineCallState(AccountLine line, SipEngineCallStateEventArgs e)
    {
        // Events for ids not in the table, already removed or not yet added, are ignored.
        if (!_calls.TryGetValue(e.CallId, out var entry)) return;
        // Local helper so each raised event carries the party, direction and name stored with the
        // call.
        SipServiceCallEventArgs Args(string? reason = null) => new(e.CallId, entry.RemoteParty, entry.Direction,
            reason, entry.DisplayName, line.Account.Id, line.Account.AccountName);

        // States not listed here, such as Held, raise nothing.
        switch (e.NewState)
        {
            case SipEngineCallState.Answered when !entry.WasAnswered:
                entry.WasAnswered = true;
                CallAnswered?.Invoke(this, Args());
                break;
            case SipEngineCallState.Ended:
                // TryRemove lets only the first Ended event for a call raise anything, even when
                // two arrive.
                if (!_calls.TryRemove(e.CallId, out _)) return;
                // An outgoing call that was never answered and not hung up here failed.
                if (!entry.WasAnswered && entry.Direction == CallDirection.Outbound && e.Reason != "local hangup")
                    CallFailed?.Invoke(this, Args(e.Reason));
                else
                    CallEnded?.Invoke(this, Args(e.Reason));
                break;
        }
    }

    /// <summary>
    /// Shared wrapper for the per-call actions: an unknown id or any exception from the action is
    /// logged and returned as false.
    /// </summary>
    private async Task<bool> OnCallAsync(string callId, Func<ICall, Task> action, string what)
    {
        if (GetCall(callId) is not { } call)
        {
            _logger?.LogWarning("[SIP] {What}: no call {CallId}", what, callId);
            return false;
        }
        try
        {
            await action(call).ConfigureAwait(false);
            return true;
        }
        catch (Exception ex)
        {
            _logger?.LogError(ex, "[SIP] {What} failed for {CallId}", what, callId);
            return false;
        }
    }

    /// <summary>
    /// The state check after the await turns an answer that did not reach Answered into false
    /// through the wrapper's catch.
    /// </summary>
    public Task<bool> AnswerCallAsync(string callId) =>
        OnCallAsync(callId, async c =>
        {
            await c.AnswerAsync().ConfigureAwait(false);
            if (c.State != SipEngineCallState.Answered) throw new InvalidOperationException($"call is {c.State}");
        }, "Answer");

    public Task<bool> RejectCallAsync(string callId) => OnCallAsync(callId, c => c.RejectAsync(), "Reject");

    public Task<bool> HangupCallAsync(string callId) => OnCallAsync(callId, c => c.HangupAsync(), "Hangup");

    /// <summary>
    /// Succeeds only when the call ends up Held.
    /// </summary>
    public Task<bool> HoldCallAsync(string callId) =>
        OnCallAsync(callId, async c =>
        {
            await c.HoldAsync().ConfigureAwait(false);
            if (c.State != SipEngineCallState.Held) throw new InvalidOperationException($"call is {c.State}");
        }, "Hold");

    /// <summary>
    /// Resuming must leave the call Answered; any other state is reported as false.
    /// </summary>
    public Task<bool> UnholdCallAsync(string callId) =>
        OnCallAsync(callId, async c =>
        {
            await c.UnholdAsync().ConfigureAwait(false);
            if (c.State != SipEngineCallState.Answered) throw new InvalidOperationException($"call is {c.State}");
        }, "Unhold");

    /// <summary>
    /// The digit string goes to the call unchanged.
    /// </summary>
    public Task<bool> SendDtmfAsync(string callId, string digit) => OnCallAsync(callId, c => c.SendDtmfAsync(digit), "DTMF");

    /// <summary>Blind transfer; true once the far end reports the new call answered.</summary>
    public async Task<bool> TransferCallAsync(string callId, string transferTarget)
    {
        var transferred = false;
        // OnCallAsync finishes before the right side of && is read, so the flag holds the transfer
        // result; both the lookup and the transfer must succeed.
        return await OnCallAsync(callId, async c => transferred = await c.TransferAsync(transferTarget).ConfigureAwait(false), "Transfer")
            && transferred;
    }

    /// <summary>
    /// Attended transfer: asks the party of <paramref name="originalCallId"/> to replace the
    /// consultation call with a call of its own to the consultation's far end.
    /// </summary>
    public async Task<bool> AttendedTransferAsync(string originalCallId, string consultationCallId)
    {
        // Both calls must be IceCallSession instances; a missing or other kind of consultation
        // call returns false without a log line, and the original's type is checked inside the
        // action.
        if (GetCall(consultationCallId) is not IceCallSession consultation) return false;
        var transferred = false;
        return await OnCallAsync(originalCallId, async c =>
            transferred = c is IceCallSession original && await original.AttendedTransferAsync(consultation).ConfigureAwait(false),
            "AttendedTransfer") && transferred;
    }

    /// <summary>
    /// Cancels each pending unregister and disposes each engine without sending an unregister; the
    /// calls table is left as it is.
    /// </summary>
    public void Dispose()
    {
        foreach (var id in _lines.Keys.ToList())
        {
            if (_lines.TryRemove(id, out var line))
            {
                Interlocked.Exchange(ref line.PendingUnregister, null)?.Cancel();
                line.Engine.Dispose();
            }
        }
    }
}
