using System.Collections.Concurrent;
using System.Security.Cryptography;
using System.Text;
using Microsoft.Extensions.Http;
using Microsoft.Extensions.Logging;
using SIPSorcery.Net;
using SIPSorcery.SIP;
using SIPSorcery.SIP.App;
using Softphone.Shared.Models;
using Softphone.Shared.Services.Codecs;
using Softphone.Shared.Services.Interfaces;
using Softphone.Shared.Services.Rtp;

namespace Softphone.Shared.Services.Sip;

/// <summary>
/// <see cref="ISipEngine"/> that registers and places calls over WS+WSS
/// (RFC 7118) using <see cref="WssSipConnectionPool"/> + <see cref="IceRtpSession"/>.
///
/// Registration goes through SIPSorcery's <see cref="SIPRegistrationUserAgent"/>
/// bound to the SIP transport of the pooled WSS connection.
///
/// Outbound calls use SIPSorcery's <see cref="SIPUserAgent"/>, which handles
/// INVITE/100/180/200/ACK. The media session handed to it is the peer
/// connection of an <see cref="IceRtpSession"/>.
/// </summary>
public sealed class WssSipEngine : ISipEngine, IDisposable
{
    private readonly SipAccount _account;
    private readonly WssSipConnectionPool _connectionPool;
    private readonly IceServerProvider _iceServerProvider;
    private readonly ICodecRegistry _codecRegistry;
    private readonly IAudioService? _audioService;
    private readonly AudioServiceAdapter? _audioAdapter;
    private readonly ILoggerFactory? _loggerFactory;
    private readonly ILogger<WssSipEngine>? _logger;

    private WssSipConnection? _connection;
    private SIPRegistrationUserAgent? _registrationAgent;
    private string? _registeredUsername;
    private string? _registeredPassword;
    private string? _registeredDomain;
    private string? _registeredDisplayName;
    private string? _userAgentString;
    private readonly Dictionary<string, IceCallSession> _activeCalls = new();
    private readonly object _callsLock = new();
    private readonly object _mwiLock = new();
    private readonly SemaphoreSlim _connectionGate = new(1, 1);
    private SIPNotifierClient? _mwiClient;
    private bool _mwiRequested;
    private string? _mwiOverrideUri;
    private int _mwiExpiresSeconds = 3600;

    private bool _isRegistered;
    private bool _disposed;
    private bool _suppressRegistrationEvents;

    // Tracks consecutive REGISTER failures. After
    // `RegFailureThresholdForReconnect` consecutive failures with no
    // successful registration in between, the WSS connection is reported
    // as disconnected so it reconnects on a fresh socket.
    // Reset to zero on successful registration.
    private int _consecutiveRegistrationFailures;
    private const int RegFailureThresholdForReconnect = 3;

    // Only ONE re-register attempt may be in flight per engine at any moment.
    // If a second Connected edge arrives while one is still running it is
    // dropped — the in-flight one refreshes the registration.
    private int _reregisterInFlight; // Interlocked, 0 or 1
    private int _registerInFlight; // Interlocked, 0 or 1 — count of in-progress RegisterCoreAsync calls

    // Last SIP transport we bound to the transport-request handler. Tracked
    // separately so an incoming INVITE can still find a live transport
    // without going through the registration agent.
    private SIPTransport? _boundTransport;

    // Bumped for each new registration agent (and on unregister) so callbacks
    // from a replaced agent can be detected and ignored.
    private int _registrationGeneration;

    /// <summary>
    /// Set true the moment SIPSorcery emits RegistrationFailed (the server
    /// definitively rejected our REGISTER), reset false for each fresh
    /// agent. <see cref="RegisterCoreAsync"/> polls this during its
    /// 15-second wait and stops waiting as soon as it flips.
    /// </summary>
    private volatile bool _registrationFailedDefinitively;

    public WssSipEngine(
        SipAccount account,
        WssSipConnectionPool connectionPool,
        IceServerProvider iceServerProvider,
        ICodecRegistry codecRegistry,
        IAudioService? audioService = null,
        ILoggerFactory? loggerFactory = null)
    {
        _account = account;
        _connectionPool = connectionPool;
        _iceServerProvider = iceServerProvider;
        _codecRegistry = codecRegistry;
        _audioService = audioService;
        _loggerFactory = loggerFactory;
        _logger = loggerFactory?.CreateLogger<WssSipEngine>();

        if (audioService != null)
        {
            _audioAdapter = new AudioServiceAdapter(
                audioService,
                codecRegistry,
                loggerFactory?.CreateLogger<AudioServiceAdapter>());
            // Audio capture/playback hiccups are only logged. Genuine start
            // failures go through OnFatalAudioStartError instead.
            _audioAdapter.OnAudioSourceError += message =>
                _logger?.LogDebug("[WSS-ENGINE] Audio capture error (log-only): {Message}", message);
            _audioAdapter.OnAudioSinkError += message =>
                _logger?.LogDebug("[WSS-ENGINE] Audio playback error (log-only): {Message}", message);
            _audioAdapter.OnFatalAudioStartError += HandleFatalAudioStartError;
        }
    }

    private void HandleFatalAudioStartError(string message, long sessionToken)
    {
        // Stale error from a previous audio session: log-only — don't touch
        // the current call.
        if (_audioAdapter is not null && !_audioAdapter.IsCurrentAudioSession(sessionToken))
        {
            _logger?.LogWarning(
                "[WSS-ENGINE] Fatal audio start error from stale audio session {Token} — ignoring: {Message}",
                sessionToken,
                message);
            return;
        }

        _logger?.LogError("[WSS-ENGINE] Fatal audio start error: {Message}", message);

        // A call with no audio is useless — end the affected calls.
        List<IceCallSession> active;
        lock (_callsLock)
        {
            // The calls are copied under the lock so EndForMediaFailure can raise Ended, and
            // TrackCall's handler can remove entries, without changing the dictionary during
            // iteration.
            active = _activeCalls.Values.ToList();
        }
        foreach (var call in active)
        {
            // Only Ringing and Answered calls are ended. Calls in any other state are left alone.
            if (call.State is SipEngineCallState.Ringing or SipEngineCallState.Answered)
            {
                _logger?.LogError("[WSS-ENGINE] Ending call {CallId} — audio failed to start", call.CallId);
                call.EndForMediaFailure("audio-failure");
            }
        }
    }

    public bool IsRegistered => _isRegistered;
    /// <summary>Microphone mute of this engine's calls (null without an audio service).</summary>
    internal IAudioMuteController? AudioMuteController => _audioAdapter;
    /// <summary>True when the push-info provider has returned a non-empty
    /// payload.</summary>
    public bool HasCachedPushInfo => !string.IsNullOrEmpty(_cachedPushInfo);
    public event EventHandler<string>? RegistrationStateChanged;
    public event EventHandler<SipEngineIncomingCallEventArgs>? IncomingCall;
    public event EventHandler<SipEngineCallStateEventArgs>? CallStateChanged;
    public event EventHandler<SipEngineMwiEventArgs>? MessageWaitingIndicator;
    public event EventHandler<string>? Error;

    /// <summary>
    /// Registers with the PBX via REGISTER over WSS. While it runs,
    /// <see cref="OnConnectionStateChanged"/> ignores Connected edges.
    /// </summary>
    public async Task<bool> RegisterAsync(
        string username,
        string password,
        string domain,
        string? displayName = null,
        string? userAgent = null,
        SipOutboundProxy? outboundProxy = null,
        CancellationToken cancellationToken = default)
    {
        // The increment comes before any await, so OnConnectionStateChanged sees the count even
        // while the pooled connection is still being acquired. Both the increment and the
        // decrement use Interlocked, so overlapping callers still bring the count back to zero.
        Interlocked.Increment(ref _registerInFlight);
        try
        {
            return await RegisterCoreAsync(username, password, domain, displayName, userAgent, outboundProxy, cancellationToken).ConfigureAwait(false);
        }
        finally
        {
            Interlocked.Decrement(ref _registerInFlight);
        }
    }

    private async Task<bool> RegisterCoreAsync(
        string username,
        string password,
        string domain,
        string? displayName,
        string? userAgent,
        SipOutboundProxy? outboundProxy,
        CancellationToken cancellationToken)
    {
        if (outboundProxy is not null)
        {
            // The WSS engine resolves its endpoint from the account; an
            // outbound proxy is not supported here.
            throw new ArgumentException(
                "WssSipEngine does not honour SipOutboundProxy. Endpoints are resolved from SipAccount.Endpoints. Update the caller to pass null.",
                nameof(outboundProxy));
        }
        // Trim a stray trailing '@' off both username and domain, which
        // would otherwise flow verbatim into REGISTER / Contact /
        // Authorization headers.
        _registeredUsername = username?.Trim('@') ?? username;
        _registeredPassword = password;
        _registeredDomain = domain?.Trim('@') ?? domain;
        _registeredDisplayName = displayName;
        _userAgentString = userAgent ?? "Beacon Softphone/1.0";

        // Invalidate the cached instance ID; it is rebuilt from the new credentials.
        _sipInstanceId = null;

        var endpoint = SipEndpointResolver.ResolvePreferred(_account);
        // Returns false without touching the current connection or registration, so an earlier
        // registration stays active.
        if (endpoint is null)
        {
            var msg = $"No WSS endpoint available for {_account.Username}@{_account.Domain}. Endpoints={_account.Endpoints.Count}; ensure sip-domain-lookup has been refreshed.";
            _logger?.LogError("[WSS-ENGINE] {Msg}", msg);
            Error?.Invoke(this, msg);
            return false;
        }

        // The key includes the path, defaulting to "/ws". Two endpoints that differ only in path
        // use separate pooled connections.
        var key = new WssEndpointKey(endpoint.Host, endpoint.Port, endpoint.Path ?? "/ws");

        // Acquire the pooled connection under _connectionGate. Remember
        // whether this call acquired it, so a failed attempt releases it again.
        var acquiredNow = false;
        try
        {
            await _connectionGate.WaitAsync(cancellationToken);
            try
            {
                // Three cases after the gate:
                // 1. No connection at all (first call): acquire.
                // 2. Connection exists for the same endpoint: reuse.
                // 3. Connection exists for a DIFFERENT endpoint: release the
                //    old + acquire the new.
                if (_connection == null)
                {
                    _connection = await _connectionPool.AcquireAsync(key, cancellationToken);
                    acquiredNow = true;
                }
                else if (_connection.Endpoint != key)
                {
                    // The old pooled reference is released while the gate is still held, so no
                    // other caller sees _connection pointing at a released entry.
                    await ReleaseConnectionLockedAsync();
                    _connection = await _connectionPool.AcquireAsync(key, cancellationToken);
                    acquiredNow = true;
                }
            }
            finally
            {
                _connectionGate.Release();
            }
        }
        catch (Exception ex)
        {
            _logger?.LogError(ex, "[WSS-ENGINE] Failed to acquire connection for {Endpoint}", key);
            Error?.Invoke(this, $"Connection acquire failed: {ex.Message}");
            return false;
        }

        // Always (re)bind closures.
        _connection.RequestSending -= InjectCustomHeaders;
        _connection.RequestSending += InjectCustomHeaders;
        _connection.StateChanged -= OnConnectionStateChanged;
        _connection.StateChanged += OnConnectionStateChanged;

        // Transport may be missing while the connection reconnects — wait
        // up to 6s for it to come back.
        var transport = _connection.Transport;
        if (transport is null)
        {
            _logger?.LogInformation(
                "[WSS-ENGINE] Register: transport not ready (state={State}) — waiting for reconnect",
                _connection.State);
            var transportDeadline = DateTime.UtcNow.AddSeconds(6);
            // The loop waits for the Connected state, not for Transport, and gives up after 6s or
            // on cancellation. Transport is then read once more and may still be null.
            while (DateTime.UtcNow < transportDeadline &&
                   _connection.State != WssConnectionState.Connected &&
                   !cancellationToken.IsCancellationRequested)
            {
                // Cancelling here throws OperationCanceledException out of RegisterAsync. Unlike
                // the acquire step, this is not turned into a false result.
                await Task.Delay(100, cancellationToken);
            }
            transport = _connection.Transport;
        }

        if (transport is null)
        {
            Error?.Invoke(this, "Connection has no transport");
            if (acquiredNow)
            {
                await ReleaseConnectionAsync();
            }
            return false;
        }

        // Removing then adding avoids a double subscription when the same transport is bound
        // again, which would otherwise answer each INVITE twice.
        transport.SIPTransportRequestReceived -= OnTransportRequestReceived;
        transport.SIPTransportRequestReceived += OnTransportRequestReceived;
        // This is remembered so an incoming INVITE can still reach a transport while _connection
        // is briefly null or being rebuilt.
        _boundTransport = transport;

        // ── Register ──
        _registrationAgent = CreateRegistrationAgent(transport);
        _registrationAgent.Start();

        // Wait up to 15s for the initial registration to succeed or fail.
        var startTime = DateTime.UtcNow;
        try
        {
            // The 15s timeout and the caller's token are linked, so either ends the wait. Both
            // land in the OperationCanceledException catch and return the current _isRegistered
            // rather than throwing.
            using var timeoutCts = new CancellationTokenSource(TimeSpan.FromSeconds(15));
            using var linkedCts = CancellationTokenSource.CreateLinkedTokenSource(timeoutCts.Token, cancellationToken);
            while (!_isRegistered)
            {
                // Fail fast when the server has definitively rejected this
                // registration instead of waiting out the timeout.
                if (_registrationFailedDefinitively)
                {
                    var failedElapsedMs = (DateTime.UtcNow - startTime).TotalMilliseconds;
                    _logger?.LogWarning(
                        "[WSS-ENGINE] Registration failed definitively after {Elapsed}ms — not waiting out the timeout",
                        failedElapsedMs);
                    break;
                }
                await Task.Delay(100, linkedCts.Token);
            }
        }
        catch (OperationCanceledException)
        {
            var timeoutElapsedMs = (DateTime.UtcNow - startTime).TotalMilliseconds;
            _logger?.LogWarning("[WSS-ENGINE] Registration wait timed out after {Elapsed}ms", timeoutElapsedMs);
        }

        // On timeout the agent is left running and may still register later. That success then
        // raises RegistrationStateChanged even though this call returned false.
        return _isRegistered;
    }

    /// <summary>
    /// Builds a SIPSorcery <see cref="SIPRegistrationUserAgent"/> bound to the
    /// given transport, stopping any previous agent first.
    /// </summary>
    private SIPRegistrationUserAgent CreateRegistrationAgent(SIPTransport transport)
    {
        // The previous agent is stopped before the new one exists, so two agents never refresh the
        // same AOR at the same time.
        try { _registrationAgent?.Stop(true); }
        catch (Exception ex) { _logger?.LogDebug(ex, "[WSS-ENGINE] Old registration agent stop threw (benign)"); }
        _registrationAgent = null;

        const int registerMaxRetries = 3;
        const int regExpirySeconds = 3600;

        // The 3600s expiry and retry count of 3 apply to every agent this engine creates. The 60
        // and 300 arguments are passed straight to SIPRegistrationUserAgent.
        var agent = new SIPRegistrationUserAgent(
            transport,
            _registeredUsername,
            _registeredPassword,
            _registeredDomain,
            regExpirySeconds,
            60,
            300,
            registerMaxRetries,
            true,
            false)
        {
            UserAgent = _userAgentString,
            AdjustRegister = AdjustRegisterRequest,
            OutboundProxy = _connection!.OutboundProxy,
        };

        // Each fresh agent gets its own generation tag so callbacks from a
        // previously replaced agent can be detected and ignored.
        var generation = Interlocked.Increment(ref _registrationGeneration);
        // This is reset for each fresh agent; otherwise a rejection from the previous agent would
        // end the new 15s wait at once.
        _registrationFailedDefinitively = false;

        agent.RegistrationSuccessful += (uri, response) =>
        {
            if (generation != Volatile.Read(ref _registrationGeneration))
            {
                return;
            }

            _isRegistered = true;
            // Reset on every successful registration.
            _consecutiveRegistrationFailures = 0;
            _logger?.LogInformation("[WSS-ENGINE] Registered {Uri}", uri);
            RaiseRegistrationStateChanged($"Registered");
        };

        agent.RegistrationFailed += (uri, response, errorMessage) =>
        {
            if (generation != Volatile.Read(ref _registrationGeneration))
            {
                return;
            }

            _isRegistered = false;
            // This lets the RegisterCoreAsync wait loop stop within about 100ms instead of running
            // out its 15s timeout.
            _registrationFailedDefinitively = true;
            _logger?.LogWarning("[WSS-ENGINE] Registration failed for {Uri}: {Error}", uri, errorMessage);
            Error?.Invoke(this, $"Registration failed: {errorMessage}");
            RaiseRegistrationStateChanged($"Failed");
            CountFailureAndMaybeReconnect();
        };

        agent.RegistrationTemporaryFailure += (uri, response, errorMessage) =>
        {
            if (generation != Volatile.Read(ref _registrationGeneration))
            {
                return;
            }

            // Transient failure: we DON'T declare unregistered — we count
            // the failure for the reconnect-on-too-many-failures rule.
            _logger?.LogDebug("[WSS-ENGINE] Registration temp failure for {Uri}: {Error}", uri, errorMessage);
            CountFailureAndMaybeReconnect();
        };

        agent.RegistrationRemoved += (uri, response) =>
        {
            if (generation != Volatile.Read(ref _registrationGeneration))
            {
                return;
            }

            _isRegistered = false;
            RaiseRegistrationStateChanged($"Unregistered");
        };

        return agent;

    }

    public async Task UnregisterAsync()
    {
        if (_registrationAgent != null)
        {
            try { _registrationAgent.Stop(true); }
            catch { /* ignore: tearing down */ }
            _registrationAgent = null;
        }

        // Invalidate any in-flight callback from the agent we just stopped.
        Interlocked.Increment(ref _registrationGeneration);

        TearDownMwiClient();
        _mwiRequested = false;

        await ReleaseConnectionAsync();

        _registeredUsername = null;
        _registeredPassword = null;
        _registeredDomain = null;
        _isRegistered = false;
        // This invokes the event directly rather than through RaiseRegistrationStateChanged. It
        // fires even during a ForceRefresh suppression window, and a throwing handler propagates
        // out of UnregisterAsync.
        RegistrationStateChanged?.Invoke(this, "Unregistered");
    }

    private async Task ReleaseConnectionAsync()
    {
        await _connectionGate.WaitAsync();
        try
        {
            await ReleaseConnectionLockedAsync();
        }
        finally
        {
            _connectionGate.Release();
        }
    }

    private async Task ReleaseConnectionLockedAsync()
    {
        var c = _connection;
        if (c is null) return;
        _connection = null;

        // Unbind closures before releasing so a stray future callback can't
        // re-enter us. The pool decides whether to actually close the socket.
        c.RequestSending -= InjectCustomHeaders;
        c.StateChanged -= OnConnectionStateChanged;
        var t = c.Transport;
        if (t is not null) t.SIPTransportRequestReceived -= OnTransportRequestReceived;

        // The release is by endpoint key; the pool decides whether the socket is closed.
        await _connectionPool.ReleaseAsync(c.Endpoint);
    }

    /// <summary>
    /// Tears down the current WSS connection + registration and rebuilds them
    /// from scratch. Waits up to 8s for the connection to come back, then
    /// starts a fresh registration agent on the new transport.
    /// </summary>
    public async Task<bool> ForceRefreshRegistrationAsync()
    {
        if (_connection is null
            || string.IsNullOrEmpty(_registeredUsername))
        {
            _logger?.LogWarning("[WSS-ENGINE] ForceRefresh called with no active registration");
            return false;
        }

        // Same single-flight guard as OnConnectionStateChanged: only one
        // teardown-and-rebuild should be running at a time.
        if (Interlocked.CompareExchange(ref _reregisterInFlight, 1, 0) != 0)
        {
            _logger?.LogInformation(
                "[WSS-ENGINE] ForceRefresh — re-registration already in flight, waiting for it to settle");
            // Wait briefly for the in-flight op to finish, then return its
            // outcome via _isRegistered.
            var settleDeadline = DateTime.UtcNow.AddSeconds(5);
            // The loop waits at most 5s and returns the current _isRegistered. It may return false
            // while the other rebuild is still running.
            while (DateTime.UtcNow < settleDeadline && !_isRegistered)
            {
                await Task.Delay(100);
            }
            _logger?.LogInformation(
                "[WSS-ENGINE] ForceRefresh — in-flight rebuild settled, registered={Registered}",
                _isRegistered);
            return _isRegistered;
        }

        _logger?.LogInformation("[WSS-ENGINE] ForceRefresh — tearing down WSS and rebuilding transport for fresh REGISTER");
        // This hides the transient Unregistered and Failed states caused by the deliberate
        // teardown. The task started in the finally block clears the flag and re-announces
        // Registered.
        _suppressRegistrationEvents = true;
        try
        {
            // Stop the existing agent so its retry timer doesn't fire into a
            // dead transport once we swap it out.
            try { _registrationAgent?.Stop(true); }
            catch (Exception ex) { _logger?.LogDebug(ex, "[WSS-ENGINE] Old registration agent stop threw (benign)"); }
            _registrationAgent = null;

            // Reporting the connection as disconnected makes the pool reconnect, and the resulting
            // Connected edge would normally start a re-register. That path is blocked because
            // _reregisterInFlight is already 1, so the registration here is the only one.
            await _connection.ReportDisconnectedAsync("VoIP push wake — re-establishing transport");

            // Wait up to 8s for the WSS to come back.
            var connectDeadline = DateTime.UtcNow.AddSeconds(8);
            while (DateTime.UtcNow < connectDeadline && _connection.State != WssConnectionState.Connected)
            {
                await Task.Delay(100);
            }

            if (_connection.State != WssConnectionState.Connected)
            {
                _logger?.LogWarning("[WSS-ENGINE] ForceRefresh — WSS still not Connected after teardown (state={State})", _connection.State);
                return false;
            }

            var transport = _connection.Transport;
            if (transport is null)
            {
                _logger?.LogWarning("[WSS-ENGINE] ForceRefresh — Transport null after reconnect");
                return false;
            }

            transport.SIPTransportRequestReceived -= OnTransportRequestReceived;
            transport.SIPTransportRequestReceived += OnTransportRequestReceived;
            _boundTransport = transport;

            // CreateRegistrationAgent bumps _registrationGeneration. Any callback still queued
            // from the stopped agent is ignored and cannot overwrite _isRegistered.
            _registrationAgent = CreateRegistrationAgent(transport);
            _registrationAgent.Start();
            ResubscribeMwiIfNeeded();

            _logger?.LogInformation("[WSS-ENGINE] ForceRefresh — REGISTER sent on fresh WSS transport");
            return true;
        }
        catch (Exception ex)
        {
            _logger?.LogError(ex, "[WSS-ENGINE] ForceRefresh failed");
            return false;
        }
        finally
        {
            Interlocked.Exchange(ref _reregisterInFlight, 0);
            // Keep the flag set for a moment past completion, then report the
            // resulting state.
            _ = Task.Run(async () =>
            {
                await Task.Delay(500);
                _suppressRegistrationEvents = false;
                if (_isRegistered)
                    RaiseRegistrationStateChanged("Registered");
            });
        }
    }

    private void RaiseRegistrationStateChanged(string state)
    {
        if (_suppressRegistrationEvents) return;
        try { RegistrationStateChanged?.Invoke(this, state); }
        catch (Exception ex) { _logger?.LogWarning(ex, "[WSS-ENGINE] RegistrationStateChanged handler threw"); }
    }

    /// <summary>
    /// Increments the consecutive-failure counter and, if the threshold has
    /// been reached, reports the WSS connection as disconnected so it
    /// reconnects on a fresh socket.
    /// </summary>
    private void CountFailureAndMaybeReconnect()
    {
        // The threshold is 3. The third consecutive failure, permanent or temporary, forces a
        // reconnect and the counter returns to 0. Any successful registration also resets it.
        var n = Interlocked.Increment(ref _consecutiveRegistrationFailures);
        if (n < RegFailureThresholdForReconnect) return;
        // With no connection there is nothing to reconnect. The counter stays at or above the
        // threshold, so the next failure after a connection exists reconnects at once.
        if (_connection is null) return;

        _logger?.LogWarning(
            "[WSS-ENGINE] {Count} consecutive registration failures — forcing WS reconnect",
            n);

        // Fire-and-forget: registration callbacks are not blocked on the
        // reconnect I/O.
        _connection.ReportDisconnectedAsync($"{n} consecutive REGISTER failures");

        // The counter is reset right after triggering, so the failures that follow during the
        // reconnect start a fresh count of 3.
        Interlocked.Exchange(ref _consecutiveRegistrationFailures, 0);
    }

    private void OnConnectionStateChanged(object? sender, WssConnectionStateChangedEventArgs e)
    {
        // Bail out fast if we're disposing — the conn may already be mid-teardown.
        if (_disposed) return;

        // Only act on a Connected edge reached from Connecting or Reconnecting.
        if (e.Current != WssConnectionState.Connected) return;
        // A Connected edge from any other previous state, such as Connected to Connected, is not a
        // reconnect, so it does not trigger a re-register.
        if (e.Previous != WssConnectionState.Connecting
            && e.Previous != WssConnectionState.Reconnecting) return;

        // While a registration is already in flight, that attempt IS the
        // re-register; this edge is dropped.
        if (System.Threading.Volatile.Read(ref _registerInFlight) != 0)
        {
            _logger?.LogDebug(
                "[WSS-ENGINE] Connected edge ignored — a registration is already in flight");
            return;
        }

        // Single-flight: drop this Connected edge if a re-register is
        // already running.
        if (Interlocked.CompareExchange(ref _reregisterInFlight, 1, 0) != 0)
        {
            _logger?.LogDebug("[WSS-ENGINE] Re-register already in flight — skipping duplicate trigger");
            return;
        }

        _ = Task.Run(async () =>
        {
            try
            {
                await ReregisterAfterReconnectAsync().ConfigureAwait(false);
            }
            finally
            {
                Interlocked.Exchange(ref _reregisterInFlight, 0);
            }
        });
    }

    private async Task ReregisterAfterReconnectAsync()
    {
        try
        {
            // _disposed is checked again because this runs on a pool thread and Dispose may have
            // run after the Connected edge was accepted.
            if (_disposed) return;
            if (string.IsNullOrEmpty(_registeredUsername)
                || string.IsNullOrEmpty(_registeredPassword)
                || string.IsNullOrEmpty(_registeredDomain))
            {
                _logger?.LogDebug("[WSS-ENGINE] Reconnect re-register skipped — no stored credentials");
                return;
            }
            _logger?.LogInformation("[WSS-ENGINE] WSS reconnected — re-registering {User}@{Domain}", _registeredUsername, _registeredDomain);

            // Stop the prior agent — it's bound to a dead transport.
            try { _registrationAgent?.Stop(true); }
            catch (Exception ex) { _logger?.LogDebug(ex, "[WSS-ENGINE] Old registration agent stop threw (benign)"); }

            try
            {
                // This goes through RegisterAsync, not RegisterCoreAsync, so _registerInFlight is
                // raised and later Connected edges during this re-register are ignored.
                var registered = await RegisterAsync(
                    _registeredUsername,
                    _registeredPassword,
                    _registeredDomain,
                    _registeredDisplayName,
                    _userAgentString).ConfigureAwait(false);
                // Re-subscribe MWI on the freshly rebuilt transport.
                if (registered) ResubscribeMwiIfNeeded();
            }
            catch (Exception ex)
            {
                _logger?.LogError(ex, "[WSS-ENGINE] Re-registration after reconnect failed");
            }
        }
        catch (Exception ex)
        {
            _logger?.LogError(ex, "[WSS-ENGINE] ReregisterAfterReconnectAsync escaped top-level catch");
        }
    }

    /// <summary>
    /// No out-of-band transport bring-up is needed for the WSS engine; the
    /// next <c>RegisterAsync</c> call handles connect + REGISTER.
    /// </summary>
    public Task<bool> PrepareTransportForOutboundCallAsync()
    {
        return Task.FromResult(true);
    }

    public async Task<ICall> MakeCallAsync(string destination)
    {
        if (_connection?.Transport is null)
            throw new InvalidOperationException("Cannot make call before successful registration");
        if (_audioAdapter is null)
            throw new InvalidOperationException("Audio service was not supplied — cannot make a call");

        var iceServers = await _iceServerProvider.BuildAsync(_account);
        var rtpSession = new IceRtpSession(
            _audioAdapter,
            iceServers,
            _codecRegistry,
            _account.CodecPreferences,
            _loggerFactory?.CreateLogger<IceRtpSession>(),
            false);
        await rtpSession.StartAsync();

        var userAgent = new SIPUserAgent(
            _connection.Transport,
            _connection.OutboundProxy);

        var pc = rtpSession.PeerConnection
            ?? throw new InvalidOperationException("PeerConnection unavailable");

        // INVITE AOR must match what we actually REGISTERed.
        var destUri = destination.Contains('@')
            ? SIPURI.ParseSIPURI(destination.StartsWith("sip:") ? destination : $"sip:{destination}")
            : SIPURI.ParseSIPURI($"sip:{destination}@{_registeredDomain}");

        var customHeaders = new List<string>
        {
            $"User-Agent: {_userAgentString ?? "Beacon Softphone/1.0"}",
        };

        var callDescriptor = new SIPCallDescriptor(
            _registeredUsername,
            _registeredPassword,
            destUri.ToString(),
            $"sip:{_registeredUsername}@{_registeredDomain}",
            null,
            null,
            customHeaders,
            null,
            SIPCallDirection.Out,
            "application/sdp",
            null,
            null);

        // This Guid is only the engine's key for the call. It is not the SIP Call-ID carried on
        // the INVITE, so TryGetCall for an outbound call needs this value.
        var syntheticCallId = Guid.NewGuid().ToString();

        var session = new IceCallSession(
            userAgent,
            rtpSession,
            _connection.Transport,
            _connection.OutboundProxy,
            dtmfMode: _account.DtmfMode,
            callId: syntheticCallId,
            remoteNumber: destination,
            incoming: false,
            logger: _loggerFactory?.CreateLogger<IceCallSession>());
        // The call is tracked before the INVITE is sent, so a state change raised during Call is
        // already routed through TrackCall.
        TrackCall(session);

        // The INVITE runs in the background and MakeCallAsync returns before the far end answers.
        // A rejection or an exception surfaces only as a hangup on the returned session.
        _ = Task.Run(async () =>
        {
            try
            {
                var accepted = await userAgent.Call(callDescriptor, pc);
                if (!accepted)
                {
                    _logger?.LogWarning(
                        "[OUTBOUND-CALL] SIPUserAgent.Call returned false for {CallId} — forcing hangup",
                        syntheticCallId);
                    await session.HangupAsync();
                }
            }
            catch (Exception ex)
            {
                _logger?.LogError(ex,
                    "[OUTBOUND-CALL] Background INVITE flow threw for {CallId}",
                    syntheticCallId);
                try { await session.HangupAsync(); } catch { /* already torn down */ }
            }
        });

        return session;
    }

    public ICall? TryGetCall(string callId)
    {
        lock (_callsLock)
        {
            return _activeCalls.TryGetValue(callId, out var c) ? c : null;
        }
    }

    private void TrackCall(IceCallSession call)
    {
        // An incoming call reuses the SIP Call-ID as its key. A repeated INVITE with the same
        // Call-ID replaces the tracked session, and the older session's Ended then removes the
        // newer entry.
        lock (_callsLock) { _activeCalls[call.CallId] = call; }

        // The call is removed from _activeCalls only on Ended. Events are forwarded first, so
        // handlers can still find the call through TryGetCall when it ends.
        call.StateChanged += (_, args) =>
        {
            CallStateChanged?.Invoke(this, args);
            if (args.NewState == SipEngineCallState.Ended)
            {
                lock (_callsLock) { _activeCalls.Remove(args.CallId); }
            }
        };
    }

    /// <summary>
    /// Inbound INVITE handling. Only INVITEs addressed to the registered
    /// account are answered: a media session is pre-built, the remote SDP
    /// applied, 180 Ringing sent, and <see cref="IncomingCall"/> raised.
    /// </summary>
    private async Task OnTransportRequestReceived(
        SIPEndPoint localEP,
        SIPEndPoint remoteEP,
        SIPRequest request)
    {
        if (request.Method != SIPMethodsEnum.INVITE) return;

        var toUserFilter = request.Header.To?.ToURI;
        if (toUserFilter is null) return;
        // INVITEs for any other user or host are ignored, with no response sent. The comparison
        // ignores case, and a null stored username matches no request.
        if (!string.Equals(toUserFilter.User, _registeredUsername, StringComparison.OrdinalIgnoreCase) ||
            !string.Equals(toUserFilter.Host, _registeredDomain, StringComparison.OrdinalIgnoreCase))
        {
            return;
        }

        try
        {
            if (_audioAdapter is null)
            {
                _logger?.LogError("[WSS-ENGINE] Cannot answer incoming INVITE — audio service was not supplied");
                return;
            }

            var iceServers = await _iceServerProvider.BuildAsync(_account);
            var rtpSession = new IceRtpSession(
                _audioAdapter,
                iceServers,
                _codecRegistry,
                _account.CodecPreferences,
                _loggerFactory?.CreateLogger<IceRtpSession>(),
                true);

            // Build the peer connection BEFORE letting SIPSorcery touch the
            // INVITE.
            await rtpSession.StartAsync();

            if (rtpSession.PeerConnection is not { } pc)
                throw new InvalidOperationException("PeerConnection unavailable after StartAsync");

            // Apply the caller's remote SDP before handing the INVITE to
            // SIPSorcery.
            if (!string.IsNullOrEmpty(request.Body))
            {
                var offerSdp = SDP.ParseSDPDescription(request.Body);
                var r = pc.SetRemoteDescription(SdpType.offer, offerSdp);
                if (r != SetDescriptionResultEnum.OK)
                {
                    _logger?.LogError(
                        "[WSS-ENGINE] setRemoteDescription failed: {Result}", r);
                    rtpSession.Dispose();
                    return;
                }
            }

            // Prefer the transport last bound by a registration; fall back to
            // the connection's current transport.
            var connection = _connection;
            // _boundTransport is preferred because _connection can be null between a release and
            // the next acquire.
            var transport = _boundTransport ?? connection?.Transport;
            if (transport is null)
            {
                _logger?.LogError("[WSS-ENGINE] Dropping incoming INVITE for Call-ID {CallId} — no SIP transport available (connection is likely mid-rebuild). The caller will time out on this branch.", request.Header.CallId);
                rtpSession.Dispose();
                return;
            }

            var userAgent = new SIPUserAgent(
                transport,
                connection?.OutboundProxy);

            SIPServerUserAgent? serverUserAgent = null;
            try
            {
                serverUserAgent = userAgent.AcceptCall(request);
                serverUserAgent.Progress(SIPResponseStatusCodesEnum.Ringing, null, null, null, null);
                _logger?.LogInformation("[WSS-ENGINE] Sent 180 Ringing for incoming Call-ID {CallId}", request.Header.CallId);
            }
            catch (Exception ex)
            {
                // Ringing is best-effort — failure here doesn't block the call.
                _logger?.LogWarning(ex, "[WSS-ENGINE] Failed to send 180 Ringing for Call-ID {CallId} — proceeding without it", request.Header.CallId);
                // The session is built without a server user agent, so IceCallSession gets no way
                // to answer through one for this call.
                serverUserAgent = null;
            }

            var session = new IceCallSession(
                userAgent,
                rtpSession,
                transport,
                connection?.OutboundProxy,
                dtmfMode: _account.DtmfMode,
                callId: request.Header.CallId,
                remoteNumber: request.Header.From?.FromURI?.ToString() ?? "unknown",
                incoming: true,
                originalRequest: request,
                serverUserAgent: serverUserAgent,
                logger: _loggerFactory?.CreateLogger<IceCallSession>());
            TrackCall(session);

            // Extract caller name and number
            var sipCallerName = request.Header.From?.FromName;
            var callerName = string.IsNullOrWhiteSpace(sipCallerName) ? null : sipCallerName;
            var callerUri = request.Header.From?.FromURI;
            // The bare user part is preferred as the number. The full URI is used only when the
            // From URI has no user part.
            var remoteNumber = callerUri?.User ?? callerUri?.ToString() ?? "unknown";
            _logger?.LogInformation(
                "[WSS-ENGINE] Incoming call from {DisplayName} <{Uri}> (Call-ID {CallId}) — media session pre-built",
                callerName ?? "(no display name)", callerUri?.ToString() ?? "unknown", request.Header.CallId);

            IncomingCall?.Invoke(this, new SipEngineIncomingCallEventArgs(
                session,
                remoteNumber,
                callerName,
                ReadCustomHeaders(request)));
        }
        catch (Exception ex)
        {
            _logger?.LogError(ex, "[WSS-ENGINE] Failed to handle incoming INVITE");
        }
    }

    // -----------------------------------------------------------------
    // Push-wake plumbing
    // -----------------------------------------------------------------

    private string? _cachedPushInfo;
    private Func<Task<string>>? _pushInfoProvider;

    /// <summary>
    /// Registers a callback that produces the current push info and
    /// immediately refreshes the cache from it.
    /// </summary>
    public async Task SetPushInfoProviderAsync(Func<Task<string>> provider)
    {
        _pushInfoProvider = provider;
        await RefreshPushInfoCacheAsync();
    }

    /// <summary>
    /// Re-reads the push info from the provider and updates the cache, so
    /// the next outgoing REGISTER carries an up-to-date X-Push-Info.
    /// </summary>
    public async Task RefreshPushInfoCacheAsync()
    {
        if (_pushInfoProvider is null) return;
        try
        {
            _cachedPushInfo = await _pushInfoProvider();
        }
        catch (Exception ex)
        {
            _logger?.LogWarning(ex, "[WSS-ENGINE] Push info refresh failed");
        }
    }

    private string? _deviceIdentifier;
    private string? _sipInstanceId;

    public void SetDeviceIdentifier(string deviceIdentifier)
    {
        _deviceIdentifier = deviceIdentifier;
        _sipInstanceId = null; // Invalidate cached Instance ID
    }

    /// <summary>
    /// Custom X-headers captured from incoming INVITEs and surfaced through
    /// <see cref="SipEngineIncomingCallEventArgs.CustomHeaders"/> — currently
    /// the Landavia monitoring metadata.
    /// </summary>
    private static readonly HashSet<string> Wanted = new(StringComparer.OrdinalIgnoreCase)
    {
        "X-Landavia-Monitor",
    };

    private static IReadOnlyDictionary<string, string>? ReadCustomHeaders(SIPRequest request)
    {
        var unknown = request.Header?.UnknownHeaders;
        if (unknown is null || unknown.Count == 0) return null;

        Dictionary<string, string>? found = null;
        foreach (var raw in unknown)
        {
            var idx = raw.IndexOf(':');
            if (idx <= 0) continue;
            var name = raw[..idx].Trim();
            if (!Wanted.Contains(name)) continue;
            (found ??= new(StringComparer.OrdinalIgnoreCase))[name] = raw[(idx + 1)..].Trim();
        }
        return found;
    }

    private void InjectCustomHeaders(SIPRequest request)
    {
        if (request.Method == SIPMethodsEnum.REGISTER)
        {
            // Inject push headers when push info is available.
            if (!string.IsNullOrEmpty(_cachedPushInfo))
            {
                request.Header.UnknownHeaders.Add("X-Push-Enabled: 1");
                request.Header.UnknownHeaders.Add($"X-Push-Info: {_cachedPushInfo}");
            }

            // RFC 5626 client capability advertisement.
            if (!request.Header.UnknownHeaders.Any(h => h.StartsWith("Supported:", StringComparison.OrdinalIgnoreCase)))
            {
                request.Header.UnknownHeaders.Add("Supported: outbound, path");
            }
        }
    }

    // ---- SIP+Instance (RFC 5626) -------------------------------------------

    /// <summary>
    /// Rewrites the outgoing REGISTER before SIPSorcery sends it so the
    /// Contact header advertises a stable <c>+sip.instance</c> and a
    /// deterministic <c>reg-id=1</c>. Assigned to the agent at
    /// <see cref="CreateRegistrationAgent"/> time.
    /// </summary>
    private SIPRequest AdjustRegisterRequest(SIPRequest request)
    {
        var instance = GetOrBuildSipInstance();
        if (string.IsNullOrEmpty(instance))
            return request;

            var contacts = request.Header.Contact;
            // Only the first Contact is rewritten. A REGISTER with no Contact, such as a bare
            // query, is sent unchanged.
            if (contacts?.Count > 0)
            {
            var contact = contacts[0];

            // Replace or add the +sip.instance param
            contact.ContactParameters.Set("+sip.instance", $"\"<{instance}>\"");
            // reg-id is always 1 because this engine keeps a single registration flow per account.
            contact.ContactParameters.Set("reg-id", "1");
        }

        return request;
    }

    /// <summary>
    /// Returns the stable <c>+sip.instance</c> URN for this device ×
    /// account tuple, derived as a name-based UUID from
    /// <c>deviceIdentifier:username@domain</c>. Derived rather than stored so
    /// the same account on the same device always produces the same URN.
    /// </summary>
    private string? GetOrBuildSipInstance()
    {
        // The cache is cleared by RegisterCoreAsync and SetDeviceIdentifier, so a change of
        // credentials or device rebuilds the URN on the next REGISTER.
        if (!string.IsNullOrEmpty(_sipInstanceId))
            return _sipInstanceId;

        if (string.IsNullOrEmpty(_deviceIdentifier) ||
            string.IsNullOrEmpty(_registeredUsername) ||
            string.IsNullOrEmpty(_registeredDomain))
        {
            // Without a device identifier the REGISTER goes out with no +sip.instance or reg-id.
            // AdjustRegisterRequest then passes the request through unchanged.
            return null;
        }

        // The seed joins the device identifier and the trimmed account AOR with ':' and '@'.
        // Changing its format changes the instance URN for every existing device, and a registrar
        // may then hold two Contacts for one phone.
        var seed = $"{_deviceIdentifier}:{_registeredUsername}@{_registeredDomain}";
        // Hash the seed, then overwrite the version and variant bits of the
        // first 16 bytes.
        var hash = SHA256.HashData(Encoding.UTF8.GetBytes(seed));
        // Sets the UUID version nibble to 5 and, on the next line, the RFC 4122 variant bits, so
        // the truncated SHA-256 reads as a name-based UUID. Only the first 16 of the 32 hash bytes
        // are used. The same seed always yields the same URN, so the registrar can match this
        // device's Contact across restarts.
        hash[6] = (byte)((hash[6] & 0x0F) | 0x50);
        hash[8] = (byte)((hash[8] & 0x3F) | 0x80);
        var uuid = new Guid(hash.AsSpan(0, 16).ToArray());

        _sipInstanceId = $"urn:uuid:{uuid}";
        return _sipInstanceId;
    }

    // ---- MWI (RFC 3842) ----------------------------------------------------

    /// <summary>
    /// Issues a SIP SUBSCRIBE for <c>Event: message-summary</c> at
    /// <paramref name="overrideUri"/> (or the registered AOR if null) over
    /// the existing WSS transport.
    /// </summary>
    public Task<bool> SubscribeToMessageSummaryAsync(string? overrideUri = null, int expiresSeconds = 3600)
    {
        if (_connection?.Transport is null
            || string.IsNullOrEmpty(_registeredUsername)
            || string.IsNullOrEmpty(_registeredDomain))
        {
            _logger?.LogWarning("[MWI] Subscribe called before registration");
            return Task.FromResult(false);
        }

        SIPURI subUri;
        try
        {
            subUri = string.IsNullOrWhiteSpace(overrideUri)
                ? new SIPURI(_registeredUsername, _registeredDomain, null)
                : SIPURI.ParseSIPURI(overrideUri);
        }
        catch (Exception ex)
        {
            _logger?.LogError(ex, "[MWI] Invalid subscribe URI override: {Uri}", overrideUri);
            return Task.FromResult(false);
        }

        _logger?.LogInformation("[MWI] Subscribing to message-summary at {Uri} (account {Account})", subUri, _registeredUsername);

        try
        {
            // The old client is stopped and the new one created under one lock, so two subscribes
            // running at once cannot leave two live SIPNotifierClients.
            lock (_mwiLock)
            {
                TearDownMwiClient();
                _mwiRequested = true;
                _mwiOverrideUri = overrideUri;
                _mwiExpiresSeconds = expiresSeconds;

                _mwiClient = new SIPNotifierClient(
                    _connection.Transport,
                    _connection.OutboundProxy,
                    SIPEventPackagesEnum.MessageSummary,
                    subUri,
                    _registeredUsername,
                    _registeredDomain,
                    _registeredPassword ?? string.Empty,
                    expiresSeconds,
                    null);

                _mwiClient.SubscriptionSuccessful += uri =>
                    _logger?.LogInformation("[MWI] Subscribed to message-summary at {Uri}", uri);

                _mwiClient.SubscriptionFailed += (uri, status, reason) =>
                {
                    // A server answering 405 to SUBSCRIBE does not support
                    // MWI — log and move on.
                    if (reason?.Contains("405") == true || status.ToString().Contains("MethodNotAllowed"))
                    {
                        _logger?.LogInformation("[MWI] Server does not support SUBSCRIBE at {Uri} (405)", uri);
                        return;
                    }

                    _logger?.LogWarning("[MWI] SUBSCRIBE failed at {Uri}: {Status} ({Reason})", uri, status, reason);
                };

                _mwiClient.NotificationReceived += OnMwiNotification;
                _mwiClient.Start();
            }

            return Task.FromResult(true);
        }
        catch (Exception ex)
        {
            _logger?.LogError(ex, "[MWI] Failed to start SIP SUBSCRIBE");
            return Task.FromResult(false);
        }
    }

    /// <summary>
    /// Stops any active message-summary subscription. Safe to call even when no
    /// subscription exists.
    /// </summary>
    public Task UnsubscribeFromMessageSummaryAsync()
    {
        _mwiRequested = false;
        TearDownMwiClient();
        return Task.CompletedTask;
    }

    /// <summary>
    /// Re-establishes a requested message-summary subscription after a
    /// transport rebuild killed the previous <see cref="SIPNotifierClient"/>.
    /// </summary>
    private void ResubscribeMwiIfNeeded()
    {
        if (!_mwiRequested) return;

        var overrideUri = _mwiOverrideUri;
        var expires = _mwiExpiresSeconds;
        // This runs off-thread so the registration path does not wait on SUBSCRIBE. It reads the
        // saved URI and expiry captured above.
        _ = Task.Run(async () =>
        {
            try
            {
                _logger?.LogInformation("[MWI] Transport rebuilt — re-establishing message-summary subscription");
                await SubscribeToMessageSummaryAsync(overrideUri, expires);
            }
            catch (Exception ex)
            {
                _logger?.LogWarning(ex, "[MWI] Re-subscribe after transport rebuild failed");
            }
        });
    }

    private void TearDownMwiClient()
    {
        lock (_mwiLock)
        {
            if (_mwiClient is not null)
            {
                try
                {
                    _mwiClient.NotificationReceived -= OnMwiNotification;
                    _mwiClient.Stop();
                }
                catch (Exception ex)
                {
                    _logger?.LogDebug(ex, "[MWI] Error stopping SIPNotifierClient");
                }
                _mwiClient = null;
            }
        }
    }

    /// <summary>
    /// Handles an incoming NOTIFY for the <c>message-summary</c> event package.
    /// The body shape is RFC 3842:
    ///
    /// <code>
    /// Messages-Waiting: yes
    /// Voice-Message: 2/1 (0/0)
    /// </code>
    ///
    /// We expose it as a strongly-typed event rather than re-parsing in each
    /// consumer.
    /// </summary>
    private void OnMwiNotification(SIPEventPackagesEnum eventPackage, string body)
    {
        try
        {
            if (string.IsNullOrEmpty(body)) return;

            var hasMessages = body.Contains("Messages-Waiting: yes", StringComparison.OrdinalIgnoreCase);
            var newMessages = 0;
            var oldMessages = 0;

            // Voice-Message: 2/1 (0/0)  →  "new/old (new-urgent/old-urgent)"
            if (body.Contains("Voice-Message:", StringComparison.OrdinalIgnoreCase))
            {
                // Only the first Voice-Message line is read. That match is case-sensitive, while
                // the Contains check above ignores case, so a lower-case header leaves both counts
                // at 0.
                var line = body.Split('\n').FirstOrDefault(l =>
                    l.Contains("Voice-Message:"));
                if (line is not null)
                {
                    // Only the first n/m pair is read, so "2/1 (0/0)" gives new=2 and old=1, and
                    // the urgent counts in parentheses are dropped.
                    var match = System.Text.RegularExpressions.Regex.Match(line, @"(\d+)/(\d+)");
                    if (match.Success)
                    {
                        // A number too large for int makes TryParse fail and leaves that count at
                        // 0 rather than throwing.
                        int.TryParse(match.Groups[1].Value, out newMessages);
                        int.TryParse(match.Groups[2].Value, out oldMessages);
                    }
                }
            }

            _logger?.LogInformation("[MWI] NOTIFY for {Account}: new={New} old={Old}", _registeredUsername, newMessages, oldMessages);

            MessageWaitingIndicator?.Invoke(this, new SipEngineMwiEventArgs(
                hasMessages: hasMessages,
                newMessages: newMessages,
                oldMessages: oldMessages,
                account: _registeredUsername,
                rawBody: true));
        }
        catch (Exception ex)
        {
            _logger?.LogError(ex, "[MWI] Error processing NOTIFY");
        }
    }

    /// <summary>
    /// Sends a re-INVITE on every active call (ICE restart).
    /// </summary>
    public async Task RenegotiateActiveCallsAsync()
    {
        List<IceCallSession> calls;
        lock (_callsLock)
        {
            // The calls are snapshotted so re-INVITEs are awaited outside the lock. One call
            // failing does not stop the rest.
            calls = _activeCalls.Values.ToList();
        }

        foreach (var call in calls)
        {
            try
            {
                await call.SendReInviteAsync();
            }
            catch (Exception ex)
            {
                _logger?.LogWarning(ex, "[WSS-ENGINE] ICE restart failed for {CallId}", call.CallId);
            }
        }
    }

    public void Dispose()
    {
        if (_disposed) return;
        _disposed = true;
        // Detach from the connection BEFORE unregistering, so teardown
        // activity on the connection can't trigger another re-register.
        if (_connection != null)
        {
            // Unsubscribing first matters because UnregisterAsync releases the connection, and any
            // Connected edge that follows must not start a re-register.
            try { _connection.StateChanged -= OnConnectionStateChanged; }
            catch { /* connection may already be gone */ }
        }
        try
        {
            // Best-effort unregister with a 3s ceiling; abandon the wait if
            // it overruns rather than block the dispose path.
            var unregisterTask = UnregisterAsync();
            // This blocks the calling thread for up to 3s. If the wait runs out, UnregisterAsync
            // keeps running in the background after Dispose returns.
            if (!unregisterTask.Wait(TimeSpan.FromSeconds(3)))
            {
                _logger?.LogWarning("[WSS-ENGINE] Dispose unregister did not complete within 3s — abandoning wait");
            }
        }
        catch (Exception ex)
        {
            _logger?.LogWarning(ex, "[WSS-ENGINE] Dispose unregister threw");
        }
    }
}
