using Concentus;
using Microsoft.Extensions.Logging;
using Softphone.Shared.Models;
using Softphone.Shared.Services.Calling;
using Softphone.Shared.Services.Codecs;
using SIPSorcery.Net;
using SIPSorceryMedia.Abstractions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Softphone.Shared.Services.Rtp;

public sealed class IceRtpSession : IDisposable
{
    private readonly AudioServiceAdapter _audioAdapter;
    private readonly IReadOnlyList<RTCIceServer> _iceServers;
    private readonly ICodecRegistry _codecRegistry;
    private readonly CodecPreferences _codecPreferences;
    private readonly ILogger<IceRtpSession>? _logger;

    private RTCPeerConnection? _peerConnection;
    private bool _isStarted;
    private bool _disposed;

    // Tracks whether OnAudioFormatsNegotiated has already fired-and-started
    // audio for THIS session. Re-INVITEs that race with the codec switch
    // can re-trigger the SIPSorcery event; we must not call
    // AudioServiceAdapter.StartAudio twice (the second call would reset
    // the audio pipeline mid-call).
    private int _audioStartedFlag;

    // SendonlyRingback inbound flow: defer starting the capture pipeline
    // until we actually answer the call.
    private readonly bool _deferCapture;
    private volatile bool _captureRequested;
    private volatile bool _captureWaitingForRequest;
    private readonly object _captureGate = new();

    // Tick of the last RTP packet received on this session. Read by
    // CallSessionManager's ICE watchdog to detect zombie ICE-CONNECTED
    // sessions where neither side receives any audio.
    private long _lastRtpReceivedTicks;

    // Token assigned to the audio session this RTP session currently
    // owns inside AudioServiceAdapter. Close is ignored if a newer
    // session has taken over the adapter — guards against a stale
    // close during mid-call codec reneg.
    private long _audioSessionToken;

    public IceRtpSession(
        AudioServiceAdapter audioAdapter,
        IReadOnlyList<RTCIceServer> iceServers,
        ICodecRegistry codecRegistry,
        CodecPreferences codecPreferences,
        ILogger<IceRtpSession>? logger = null,
        bool deferCapture = false)
    {
        _audioAdapter = audioAdapter;
        _iceServers = iceServers;
        _codecRegistry = codecRegistry;
        _codecPreferences = codecPreferences;
        _logger = logger;
        _deferCapture = deferCapture;
    }

    /// <summary>
    /// Called by the orchestrator after <c>AnswerCallAsync</c> WS round-trip
    /// succeeds. Releases the deferred capture hold from SetRemoteDescription.
    /// Safe to call multiple times — subsequent calls are no-ops.
    /// </summary>
    public async Task StartCaptureNowAsync()
    {
        if (!_deferCapture) return; // Outbound caller — capture starts immediately at OnAudioFormatsNegotiated.
        if (_captureRequested) return; // Already released — second call (e.g. Pulling→Answered after HandleIncomingAudioStartAsync) is a no-op.
        // The flag is set before checking _captureWaitingForRequest. If negotiation completes
        // after this line, OnAudioFormatsNegotiated sees _captureRequested and starts capture
        // itself, so the mic is not left off.
        bool waiting;
        lock (_captureGate)
        {
            if (_captureRequested) return;
            _captureRequested = true;
            waiting = _captureWaitingForRequest;
        }
        if (waiting)
        {
            try
            {
                _logger?.LogInformation("[RTP] Releasing deferred capture (call answered)");
                await _audioAdapter.StartAudio().ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                _logger?.LogError(ex, "[RTP] Releasing deferred capture failed");
                // If StartAudio throws here, _captureRequested stays true. A later call returns
                // early instead of retrying.
                throw;  // propagate so UI shows the actual mic error, not a silent "connected" with no audio
            }
        }
    }

    public RTCPeerConnection? PeerConnection => _peerConnection;
    public event Action? IceConnected;
    public event Action<string>? IceFailed;
    public event Action? IceDisconnected;
    public event Action? Closed;

    /// <summary>
    /// UTC ticks of the last RTP packet processed by this session, or 0 if
    /// none received yet. Used by the ICE watchdog to detect a connection
    /// that looks healthy at the ICE layer but is silently zombie — common
    /// case: peer crashed and stopped sending.
    /// </summary>
    public long LastRtpReceivedTicks => Interlocked.Read(ref _lastRtpReceivedTicks);

    public async Task StartAsync()
    {
        // Repeated calls are no-ops, and a disposed session is never restarted.
        if (_isStarted || _disposed)
            return;

        // Codec negotiation is now deferred until the remote offer arrives.
        // RTCPeerConnection automatically matches the offered codecs against
        // the ones registered via AudioServiceAdapter.RestrictFormats, then
        // fires OnAudioFormatsNegotiated with the actual selected codec.
        // This unblocks Opus — and any future codec the user adds —
        // without us having to guess what the peer will agree to.
        var peerConnection = new RTCPeerConnection(new RTCConfiguration
        {
            iceServers = _iceServers.ToList()
        });

        var availableAudioFormats = _codecRegistry.BuildOfferList(_codecPreferences.EnabledInOrder);
        // telephone-event is advertised in the SDP but is not a real audio codec. It is left out
        // of the allowlist so the adapter never tries to encode or decode DTMF events as speech.
        var allowedCodecs = availableAudioFormats
            .Where(f => !string.Equals(f.FormatName, "telephone-event", StringComparison.OrdinalIgnoreCase))
            .Select(f => f.Codec)
            .ToHashSet();

        // Restrict the codec allowlist BEFORE creating the SDP offer.
        // SIPSorcery calls GetSourceFormats()/GetSinkFormats() on the
        // audio adapter the moment createOffer runs, so the candidate
        // pool has to be ready by then — otherwise the offered SDP
        // defaults to SIPSorcery's full set.
        _audioAdapter.RestrictFormats(f => allowedCodecs.Contains(f.Codec));

        // Also restrict the SINK side with the same allowlist, so inbound
        // decoding matches the offered codecs.
        _audioAdapter.RestrictFormats(f => allowedCodecs.Contains(f.Codec), (IAudioSink)_audioAdapter);

        // Build the candidate list: Opus first so it wins negotiation when both
        // sides support it, then the rest of the user's priority order. Using
        // the registry means every codec the user has toggled on (G729, iLBC,
        // speex narrowband, G722, PCMA, PCMU, Opus, …) is advertised in the
        // SDP — without that, G722-only plant carriers reject the call with
        // "SDP codec not supported (488)" because PCMU/PCMA aren't in their
        // capability set and the offered Opus isn't allowed either.
        var sdpMediaFormats = availableAudioFormats
            .Select(f => new SDPAudioVideoMediaFormat(f))
            .ToList();
        var mediaStreamTrack = new MediaStreamTrack(
            SDPMediaTypesEnum.audio,
            false,
            sdpMediaFormats,
            MediaStreamStatusEnum.SendRecv);

        peerConnection.addTrack(mediaStreamTrack);

        // SIPSorcery delivers encoded audio via the source adapter's
        // encoded-sample event instead of calling SendAudio directly,
        // so each side needs to be wired up manually.
        _audioAdapter.OnAudioSourceEncodedSample += peerConnection.SendAudio;

        // Decide which codec the peer agreed to. SIPSorcery fires this
        // event after both SDPs are processed (i.e. immediately
        // after SetRemoteDescription during the answer/inbound path).
        peerConnection.OnAudioFormatsNegotiated += OnAudioFormatsNegotiated;

        peerConnection.OnRtpPacketReceived += (remoteEndPoint, mediaType, rtpPacket) =>
        {
            // Packets can still arrive after Dispose sets the flag while StopAsync is closing the
            // connection. They are dropped here.
            if (_disposed)
            {
                return;
            }
            if (mediaType != SDPMediaTypesEnum.audio)
            {
                return;
            }
            // Stamp the watchdog timestamp BEFORE handing to the adapter so
            // a downstream failure (sink not started, decode error) doesn't
            // look like total silence to the watchdog.
            Interlocked.Exchange(ref _lastRtpReceivedTicks, DateTime.UtcNow.Ticks);
            try
            {
                _audioAdapter.GotAudioRtp(
                    remoteEndPoint,
                    rtpPacket.Header.SyncSource,
                    rtpPacket.Header.SequenceNumber,
                    rtpPacket.Header.Timestamp,
                    rtpPacket.Header.PayloadType,
                    rtpPacket.Header.MarkerBit == 1,
                    rtpPacket.Payload);
            }
            catch (ObjectDisposedException)
            {
                // Race with StopAsync — benign, drop the packet.
            }
            catch (Exception ex)
            {
                _logger?.LogWarning(ex, "[RTP] GotAudioRtp threw");
            }
        };

        peerConnection.oniceconnectionstatechange += state =>
        {
            _logger?.LogInformation("[RTP] ICE connection state: {State}", state);
            switch (state)
            {
                case RTCIceConnectionState.connected:
                    // A new connection, either the first one or one after an ICE restart, clears
                    // any latched send failure so outbound audio resumes.
                    _audioAdapter.ResetSendErrorLatch();
                    IceConnected?.Invoke();
                    break;
                case RTCIceConnectionState.failed:
                    // failed is terminal for the attempt. disconnected may recover on its own, so
                    // it is raised as a separate event.
                    IceFailed?.Invoke($"ICE state {state}");
                    break;
                case RTCIceConnectionState.disconnected:
                    IceDisconnected?.Invoke();
                    break;
                case RTCIceConnectionState.closed:
                    Closed?.Invoke();
                    break;
            }
        };

        peerConnection.onicegatheringstatechange += state =>
        {
            _logger?.LogInformation("[RTP] ICE gathering state: {State}", state);
        };

        peerConnection.onicecandidate += candidate =>
        {
            // A null candidate marks the end of local gathering, not an error.
            if (candidate is null)
            {
                _logger?.LogInformation("[RTP] ICE local candidate: <end-of-candidates>");
                return;
            }
            _logger?.LogInformation(
                "[RTP] ICE local candidate: type={Type} proto={Proto} addr={Addr}:{Port} foundation={Foundation} priority={Prio}",
                candidate.type, candidate.protocol, candidate.address, candidate.port,
                candidate.foundation, candidate.priority);
        };

        peerConnection.onicecandidateerror += (candidate, errorMsg) =>
        {
            _logger?.LogWarning(
                "[RTP] ICE candidate error: {Error} (candidate={Candidate})",
                errorMsg, candidate?.ToString() ?? "<none>");
        };

        peerConnection.onconnectionstatechange += state =>
        {
            _logger?.LogInformation("[RTP] PeerConnection state: {State}", state);
        };

        // The connection is only published after all handlers are attached. That way
        // PeerConnection never exposes a half-wired instance.
        _peerConnection = peerConnection;
        _isStarted = true;

        // Log the format advertised in the SDP offer (not the codec the peer
        // will ultimately pick — that's determined by their answer and the
        // OnAudioFormatsNegotiated event).
        _logger?.LogInformation(
            "[RTP] IceRtpSession started; advertising {Formats}",
            string.Join(", ", availableAudioFormats.Select(f => $"{f.FormatName}/{f.RtpClockRate}")));
    }

    /// <summary>
    /// This is async void because it is a SIPSorcery event handler. Every failure must be caught
    /// inside, since an exception escaping here cannot be awaited by anyone.
    /// </summary>
    private async void OnAudioFormatsNegotiated(List<AudioFormat> formats)
    {
        var chosen = formats.FirstOrDefault();
        // FirstOrDefault on an empty list yields a default AudioFormat, so the Count check must
        // come first. The first entry is taken as the agreed codec, and an Unknown codec is
        // rejected before anything touches the adapter.
        if (formats.Count == 0 || chosen.Codec == AudioCodecsEnum.Unknown)
        {
            _logger?.LogWarning("[RTP] OnAudioFormatsNegotiated received empty/unknown format list");
            return;
        }

        _logger?.LogInformation(
            "[RTP] Negotiated codec: {Codec} @ {Rate}Hz × {Channels}ch (PT {Pt})",
            chosen.Codec, chosen.ClockRate, chosen.ChannelCount, chosen.FormatID);

        try
        {
            // The formats are set on both source and sink before the start guard. A re-fired
            // negotiation therefore still applies the new codec even though audio is not
            // restarted.
            _audioAdapter.SetAudioSourceFormat(chosen);
            _audioAdapter.SetAudioSinkFormat(chosen);

            // Idempotence: a re-INVITE that changes (or merely repeats) the
            // negotiated codec re-fires this event. We must not call
            // StartAudio a second time because the AudioServiceAdapter
            // would close + reopen the playback / capture pipelines mid-
            // call. The guard lives here at the SIPSorcery boundary.
            if (Interlocked.CompareExchange(ref _audioStartedFlag, 1, 0) != 0)
            {
                _logger?.LogInformation(
                    "[RTP] OnAudioFormatsNegotiated re-fired ({Codec}) — audio already started, ignoring",
                    chosen.Codec);
                return;
            }

            // Open a fresh audio session token BEFORE starting sink/source.
            // The token lets a subsequent Close ignore itself if some other
            // session (a more recent codec switch / network change) has
            // taken over the adapter.
            _audioSessionToken = await _audioAdapter.BeginAudioSessionAsync();

            // Both sides need to be running before audio flows:
            //   - Source encodes mic → SIPSorcery → SendAudio → peer
            //   - Sink decodes peer's RTP (delivered by GotAudioRtp) → plays
            await _audioAdapter.StartAudioSink();

            // Inbound deferred-capture path: leave the mic stream
            // unregistered until CallSessionManager.AnswerCallAsync hits
            // Answered. See _deferCapture comment.
            bool deferNow;
            lock (_captureGate)
            {
                deferNow = _deferCapture && !_captureRequested;
                if (deferNow) _captureWaitingForRequest = true;
            }
            if (deferNow)
            {
                // This records that the sink is running but the mic was held back.
                // StartCaptureNowAsync only calls StartAudio when this is set, so an answer
                // arriving before negotiation just marks _captureRequested. That lets this path
                // fall through to StartAudio itself.
                _logger?.LogInformation("[RTP] Audio capture deferred — inbound call awaiting answer");
                return;
            }

            await _audioAdapter.StartAudio();
        }
        catch (Exception ex)
        {
            _logger?.LogError(ex, "[RTP] Failed to start audio after format negotiation");
            // Allow a retry if startup itself failed.
            Interlocked.Exchange(ref _audioStartedFlag, 0);
        }
    }

    public async Task RestartAudioAfterHoldAsync()
    {
        if (!_isStarted || _disposed) return;
        try
        {
            // Fresh token: the previously-held codec switch may have stamped
            // a now-stale token. By taking a new one we both transfer
            // ownership to this session and start clean.
            _audioSessionToken = await _audioAdapter.BeginAudioSessionAsync();
            await _audioAdapter.StartAudioSink();
            await _audioAdapter.StartAudio();
            _logger?.LogInformation("[RTP] Audio restarted after unhold (token {Token})", _audioSessionToken);
        }
        catch (Exception ex)
        {
            _logger?.LogError(ex, "[RTP] RestartAudioAfterHoldAsync failed");
        }
    }

    /// <summary>
    /// Trigger an ICE restart on the underlying peer connection.
    /// Called by CallSessionManager from the WebSocket VMSP network-change
    /// event so a call survives Wi-Fi → cellular handoff (or any other IP
    /// change) instead of silently dropping RTP. Must run AFTER the local
    /// WS is back up so the new offer reaches the peer.
    /// </summary>
    public Task RestartIceAsync()
    {
        var pc = _peerConnection;
        // With no connection, because StartAsync never ran or StopAsync already ran, there is
        // nothing to restart.
        if (pc is null) return Task.CompletedTask;
        _logger?.LogInformation("[RTP] Restarting ICE on network change");
        try
        {
            // Failures are logged but not rethrown. The caller gets a completed task either way.
            pc.restartIce();
        }
        catch (Exception ex)
        {
            _logger?.LogWarning(ex, "[RTP] restartIce threw");
        }
        return Task.CompletedTask;
    }

    public async Task StopAsync()
    {
        // Both a never-started session and a second StopAsync return here.
        if (!_isStarted)
            return;

        // Snapshot the token and refuse to close audio if a newer session
        // owns it, so this session's close cannot stomp a newer session's
        // freshly-opened sink/source.
        var token = _audioSessionToken;
        // A token of 0 means no audio session was ever begun by this instance. It counts as
        // owning, but the else-if below then skips the close calls because there is nothing of
        // ours to close.
        bool ownsAudio = token == 0 || _audioAdapter.IsCurrentAudioSession(token);

        if (!ownsAudio)
        {
            _logger?.LogInformation("[RTP] Skipping audio close — a newer session owns the audio adapter");
        }
        else if (token != 0)
        {
            // Capture is closed before playback. Each close has its own try, so a failure in one
            // does not skip the other.
            try { await _audioAdapter.CloseAudio(); }
            catch (Exception ex) { _logger?.LogDebug(ex, "[RTP] CloseAudio threw (benign)"); }
            try { await _audioAdapter.CloseAudioSink(); }
            catch (Exception ex) { _logger?.LogDebug(ex, "[RTP] CloseAudioSink threw (benign)"); }
        }

        var pc = _peerConnection;
        if (pc is not null)
        {
            // Detach event handlers BEFORE Close so no further teardown
            // events reach a partially-disposed codec pipeline.
            try { pc.OnAudioFormatsNegotiated -= OnAudioFormatsNegotiated; } catch { }
            try
            {
                pc.Close("Local hangup");
            }
            catch (Exception ex)
            {
                _logger?.LogDebug(ex, "[RTP] Close threw (benign during shutdown)");
            }
        }

        // Detach the encoded-sample wiring.
        if (pc is not null)
            _audioAdapter.OnAudioSourceEncodedSample -= pc.SendAudio;

        // Clearing _isStarted allows a fresh StartAsync. After Dispose, though, _disposed still
        // blocks it.
        _peerConnection = null;
        _isStarted = false;
        // Clearing the flag lets the next negotiation on a restarted session start audio again.
        // Without it, a session reused after StopAsync would never reopen playback.
        Interlocked.Exchange(ref _audioStartedFlag, 0);
    }

    public void Dispose()
    {
        if (_disposed) return;
        // The flag is set before stopping so RTP callbacks already in flight drop their packets.
        _disposed = true;
        // Run the async stop to completion so the session releases its
        // port before the next StartAsync. Bound the wait so a buggy stop
        // can't hang Dispose — 3 s is plenty in the happy path.
        try
        {
            var task = StopAsync();
            // This blocks the calling thread for up to 3 s. If the wait times out, StopAsync keeps
            // running in the background.
            if (!task.Wait(TimeSpan.FromSeconds(3)))
            {
                _logger?.LogWarning("[RTP] Dispose stop did not complete within 3s — abandoning wait");
            }
        }
        catch (Exception ex)
        {
            _logger?.LogWarning(ex, "[RTP] Dispose stop threw");
        }
    }
}
