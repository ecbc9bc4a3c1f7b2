/*
 * Turns the user agent's ringing, answered, failed and hangup events, plus the server agent's
 * cancel on an inbound call, into the single State value. The public actions answer, reject, hang
 * up, hold, transfer, send DTMF or re-INVITE through the user agent and drive the media session
 * alongside. SetState and End are the only writers of State after construction, both under the
 * state lock. End disposes the media session before announcing Ended. Once the call is Ended,
 * SetState ignores transitions and most actions return early on their state guards.
 */
using DataModels.Enums;
using Microsoft.Extensions.Logging;
using SIPSorcery.SIP;
using SIPSorcery.SIP.App;
using Softphone.Shared.Services.Interfaces;
using Softphone.Shared.Services.Rtp;

namespace Softphone.Shared.Services.Sip;

/// <summary>
/// One call of <see cref="WssSipEngine"/>: the SIPSorcery user agent that carries the dialog
/// and the <see cref="IceRtpSession"/> that carries its media. Outgoing calls start in
/// Calling, incoming ones in Ringing; every transition raises <see cref="StateChanged"/> and
/// Ended is raised once.
/// </summary>
public sealed class IceCallSession : ICall
{
    /// <summary>
    /// How long a blind or attended transfer waits for the far end's outcome.
    /// </summary>
    private static readonly TimeSpan TransferTimeout = TimeSpan.FromSeconds(30);

    private readonly SIPUserAgent _userAgent;
    private readonly IceRtpSession _rtpSession;
    private readonly DtmfMode _dtmfMode;
    private readonly bool _incoming;
    private readonly SIPRequest? _originalRequest;
    /// <summary>
    /// Not readonly because AnswerAsync creates it when none was passed in.
    /// </summary>
    private SIPServerUserAgent? _serverUserAgent;
    private readonly ILogger<IceCallSession>? _logger;
    private readonly object _stateLock = new();
    /// <summary>
    /// 0 until End runs, then 1; swapped atomically, so End's teardown runs once even when a SIP
    /// event and a local action end the call together.
    /// </summary>
    private int _ended;

    public IceCallSession(
        SIPUserAgent userAgent,
        IceRtpSession rtpSession,
        SIPTransport transport,
        SIPEndPoint? outboundProxy,
        DtmfMode dtmfMode,
        string callId,
        string remoteNumber,
        bool incoming,
        SIPRequest? originalRequest = null,
        SIPServerUserAgent? serverUserAgent = null,
        ILogger<IceCallSession>? logger = null)
    {
        _userAgent = userAgent;
        _rtpSession = rtpSession;
        _dtmfMode = dtmfMode;
        _incoming = incoming;
        _originalRequest = originalRequest;
        _serverUserAgent = serverUserAgent;
        _logger = logger;
        CallId = callId;
        RemoteParty = remoteNumber;
        // Set directly, without raising StateChanged.
        State = incoming ? SipEngineCallState.Ringing : SipEngineCallState.Calling;

        // Ringing and answered go through SetState, which drops repeats; failures and hangups go
        // through End, which disposes media and reports a reason.
        _userAgent.ClientCallRinging += _ => SetState(SipEngineCallState.Ringing);
        _userAgent.ClientCallAnswered += _ => SetState(SipEngineCallState.Answered);
        _userAgent.ClientCallFailed += (error, _) => End(error);
        _userAgent.OnCallHungup += _ => End("remote hangup");
        if (_serverUserAgent is not null)
        {
            // Cancel is hooked only for a server agent given at construction.
            _serverUserAgent.CallCancelled += _ => End("cancelled");
        }
    }

    public string CallId { get; }
    public string RemoteParty { get; }
    public SipEngineCallState State { get; private set; }

    public event EventHandler<SipEngineCallStateEventArgs>? StateChanged;

    public async Task AnswerAsync()
    {
        // Does nothing unless this is a ringing inbound call whose INVITE was kept.
        if (!_incoming || State != SipEngineCallState.Ringing || _originalRequest is null) return;
        // Without a server user agent (the 180 could not be sent) the INVITE is accepted now.
        _serverUserAgent ??= _userAgent.AcceptCall(_originalRequest);
        // The answer is built on the media session's peer connection; without one, answering
        // throws.
        var pc = _rtpSession.PeerConnection
            ?? throw new InvalidOperationException("PeerConnection unavailable");
        // A false result from Answer ends the call instead of throwing.
        if (!await _userAgent.Answer(_serverUserAgent, pc).ConfigureAwait(false))
        {
            End("answer failed");
            return;
        }
        // State turns Answered before capture starts, so handlers see it even if capture then
        // fails.
        SetState(SipEngineCallState.Answered);
        // The inbound media session held the microphone back until the call was answered.
        await _rtpSession.StartCaptureNowAsync().ConfigureAwait(false);
    }

    public Task RejectAsync()
    {
        // Rejects with 486 Busy Here, creating a server agent from the stored INVITE when none
        // exists yet.
        if (_incoming && State == SipEngineCallState.Ringing && _originalRequest is not null)
        {
            (_serverUserAgent ?? _userAgent.AcceptCall(_originalRequest))
                .Reject(SIPResponseStatusCodesEnum.BusyHere, null);
            End("rejected");
        }
        return Task.CompletedTask;
    }

    public Task HangupAsync()
    {
        // Once ended, a second hangup sends nothing.
        if (State == SipEngineCallState.Ended) return Task.CompletedTask;
        _userAgent.Hangup();
        End("local hangup");
        return Task.CompletedTask;
    }

    /// <summary>Ends the call because its media could not start.</summary>
    public void EndForMediaFailure(string reason)
    {
        if (State == SipEngineCallState.Ended) return;
        _userAgent.Hangup();
        End(reason);
    }

    public async Task HoldAsync()
    {
        if (State != SipEngineCallState.Answered) return;
        // State moves to Held only after PutOnHold completes.
        await _userAgent.PutOnHold().ConfigureAwait(false);
        SetState(SipEngineCallState.Held);
    }

    public async Task UnholdAsync()
    {
        if (State != SipEngineCallState.Held) return;
        await _userAgent.TakeOffHold().ConfigureAwait(false);
        SetState(SipEngineCallState.Answered);
        // Audio restarts only after the unhold has completed and State is Answered again.
        await _rtpSession.RestartAudioAfterHoldAsync().ConfigureAwait(false);
    }

    /// <summary>
    /// Blind transfer (REFER). True once the far end reports the new call answered; the call
    /// is then ended here.
    /// </summary>
    public async Task<bool> TransferAsync(string destination)
    {
        // Only an established call with a dialog can be transferred; otherwise false, with nothing
        // sent.
        if (State is not (SipEngineCallState.Answered or SipEngineCallState.Held) || _userAgent.Dialogue is null)
            return false;
        // Example: "1001" becomes sip:1001@ plus the dialog's local host, "1001@pbx" becomes
        // sip:1001@pbx, and "sip:1001@pbx" is parsed unchanged.
        var target = destination.Contains('@')
            ? SIPURI.ParseSIPURI(destination.StartsWith("sip:") ? destination : $"sip:{destination}")
            : SIPURI.ParseSIPURI($"sip:{destination}@{_userAgent.Dialogue.LocalUserField.URI.Host}");
        var accepted = await _userAgent.BlindTransfer(target, TransferTimeout, CancellationToken.None).ConfigureAwait(false);
        _logger?.LogInformation("[CALL] Transfer of {CallId} to {Target}: {Result}", CallId, target, accepted);
        if (accepted)
        {
            await HangupAsync().ConfigureAwait(false);
        }
        return accepted;
    }

    /// <summary>
    /// Attended transfer (REFER with Replaces): the far end of this call is asked to replace
    /// <paramref name="consultation"/>. On success both calls are ended here.
    /// </summary>
    public async Task<bool> AttendedTransferAsync(IceCallSession consultation)
    {
        // Both calls need a dialog; no state check is made here.
        if (_userAgent.Dialogue is null || consultation._userAgent.Dialogue is null) return false;
        var accepted = await _userAgent.AttendedTransfer(consultation._userAgent.Dialogue, TransferTimeout, CancellationToken.None).ConfigureAwait(false);
        if (accepted)
        {
            // The consultation call is hung up first, then this one; each raises its own Ended.
            await consultation.HangupAsync().ConfigureAwait(false);
            await HangupAsync().ConfigureAwait(false);
        }
        return accepted;
    }

    /// <summary>
    /// Sends each digit as RFC 4733 telephone events, or as SIP INFO (application/dtmf-relay)
    /// when the account says so or, in Auto mode, when the far end offered no telephone-event.
    /// </summary>
    public async Task SendDtmfAsync(string digits)
    {
        if (State is not (SipEngineCallState.Answered or SipEngineCallState.Held)) return;
        // Example: in Auto mode, a remote SDP with telephone-event gives RTP events; with no
        // remote description the comparison to true fails, so INFO is used.
        var useInfo = _dtmfMode == DtmfMode.SipInfo
            || (_dtmfMode == DtmfMode.Auto && _rtpSession.PeerConnection?.RemoteDescription?.Media
                    .Any(m => m.MediaFormats.Any(f => f.IsTelephoneEvent)) != true);
        foreach (var digit in digits)
        {
            // RFC 4733 event codes: 0–9 map to 0–9, * to 10, # to 11, A–D to 12–15; lowercase a–d
            // are accepted too.
            var tone = char.ToUpperInvariant(digit) switch
            {
                >= '0' and <= '9' => (byte)(digit - '0'),
                '*' => (byte)10,
                '#' => (byte)11,
                >= 'A' and <= 'D' => (byte)(char.ToUpperInvariant(digit) - 'A' + 12),
                _ => (byte?)null
            };
            // Any other character, such as a space, is skipped.
            if (tone is null) continue;
            // Digits go out one by one, each awaited; the INFO body carries the upper-cased digit
            // and a fixed duration of 160.
            if (useInfo)
                await _userAgent.SendInfo("application/dtmf-relay", $"Signal={char.ToUpperInvariant(digit)}\r\nDuration=160\r\n").ConfigureAwait(false);
            else
                await _userAgent.SendDtmf(tone.Value).ConfigureAwait(false);
        }
    }

    public async Task SendReInviteAsync()
    {
        if (State is not (SipEngineCallState.Answered or SipEngineCallState.Held)) return;
        // The ICE restart completes before the re-INVITE is sent.
        await _rtpSession.RestartIceAsync().ConfigureAwait(false);
        await _userAgent.SendReInvite().ConfigureAwait(false);
    }

    private void SetState(SipEngineCallState state)
    {
        lock (_stateLock)
        {
            // Repeats are dropped, so a second ringing response raises nothing, and nothing leaves
            // Ended.
            if (State == SipEngineCallState.Ended || State == state) return;
            State = state;
        }
        // Raised after the lock is released, so handlers run without holding it.
        Raise(state, null);
    }

    private void End(string reason)
    {
        // Only the first caller passes; later ones return at once.
        if (Interlocked.Exchange(ref _ended, 1) != 0) return;
        lock (_stateLock) State = SipEngineCallState.Ended;
        _logger?.LogInformation("[CALL] {CallId} ended: {Reason}", CallId, reason);
        // Media is released before handlers hear Ended.
        _rtpSession.Dispose();
        Raise(SipEngineCallState.Ended, reason);
    }

    private void Raise(SipEngineCallState state, string? reason)
    {
        // A throwing handler is logged, so its exception never reaches the SIP event or action
        // that changed state.
        try { StateChanged?.Invoke(this, new SipEngineCallStateEventArgs(CallId, state, reason)); }
        catch (Exception ex) { _logger?.LogWarning(ex, "[CALL] StateChanged handler threw"); }
    }

    public void Dispose()
    {
        // Disposing a live call hangs it up with reason "disposed"; an ended call is left alone.
        if (State != SipEngineCallState.Ended) EndForMediaFailure("disposed");
    }
}
