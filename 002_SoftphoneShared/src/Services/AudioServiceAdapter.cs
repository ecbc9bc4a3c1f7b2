using Microsoft.Extensions.Logging;
using Softphone.Shared.Services.Codecs;
using Softphone.Shared.Services.Interfaces;
using System.Linq;
using SIPSorceryMedia.Abstractions;

namespace Softphone.Shared.Services;

/// <summary>
/// Adapter that bridges IAudioService (Softphone) with SIPSorcery's IAudioSource/IAudioSink interfaces.
///
/// Two responsibilities, both delegated to the <see cref="ICodecRegistry"/>:
///   1. Advertise the codecs this build supports (so the SDP offer aligns).
///   2. Resolve + create a per-stream <see cref="ICodecSession"/> when the remote
///      endpoint negotiates a format, so encode/decode just borrows the right
///      codec instance.
/// </summary>
public class AudioServiceAdapter : IAudioSource, IAudioSink, IAudioMuteController, IDisposable
{
    // Global pending-PCM queue: injected PCM replaces captured frames until drained.
    // Array+offset rather than List.RemoveRange(0) — the capture callback runs often
    // and each removal would shift the whole list and allocate again.
    private static readonly object _injectLock = new();
    /// <summary>
    /// Static, so injected audio is shared by every adapter instance in the process. Only the bytes
    /// from _injectOffset to the end are still unread.
    /// </summary>
    private static byte[] _injectBuffer = [];
    private static int _injectOffset;

    /// <summary>
    /// Raised with each decoded PCM buffer and its sample rate. Handlers run on the RTP receive
    /// path.
    /// </summary>
    public static event Action<byte[], int>? ReceivedPcmTap;
    /// <summary>Sample rate (Hz) of the active outgoing audio — captured from the codec session resolve in <see cref="SetAudioSourceFormat"/>.</summary>
    public static int ActiveSourceSampleRate { get; private set; }
    /// <summary>Sample rate (Hz) of the active incoming audio — captured from the codec session resolve in <see cref="SetAudioSinkFormat"/>.</summary>
    public static int ActiveSinkSampleRate { get; private set; }

    /// <summary>
    /// Appends new PCM after any unread remainder and compacts it into a fresh array with offset 0.
    /// Already-consumed bytes are dropped, so the buffer never grows by what was played.
    /// </summary>
    public static void InjectPcm(byte[] pcm) { lock (_injectLock) { var remaining = _injectBuffer.Length - _injectOffset; var merged = new byte[remaining + pcm.Length]; Buffer.BlockCopy(_injectBuffer, _injectOffset, merged, 0, remaining); Buffer.BlockCopy(pcm, 0, merged, remaining, pcm.Length); _injectBuffer = merged; _injectOffset = 0; } }
    public static bool HasPendingInjection { get { lock (_injectLock) { return _injectOffset < _injectBuffer.Length; } } }
    public static void ClearInjection() { lock (_injectLock) { _injectBuffer = []; _injectOffset = 0; } }
    /// <summary>
    /// Returns null when nothing is pending. Otherwise it always returns exactly count bytes. If
    /// fewer are left, the tail stays zero (silence). For example, with 100 bytes pending and count
    /// 320, the result holds 100 bytes of PCM followed by 220 zero bytes.
    /// </summary>
    private static byte[]? TakeInjection(int count)
    {
        lock (_injectLock)
        {
            var available = _injectBuffer.Length - _injectOffset;
            if (available <= 0) return null;
            var take = Math.Min(count, available);
            var result = new byte[count];
            Buffer.BlockCopy(_injectBuffer, _injectOffset, result, 0, take);
            _injectOffset += take;
            // Once fully drained, the buffer is dropped so the old array can be collected.
            if (_injectOffset >= _injectBuffer.Length) { _injectBuffer = []; _injectOffset = 0; }
            return result;
        }
    }

    private readonly IAudioService _audioService;
    private readonly ICodecRegistry _codecs;
    private readonly ILogger? _logger;
    private bool _isStarted = false;
    private bool _isStartingCapture = false;
    private bool _isStartingPlayback = false;
    private bool _isStoppingCapture = false;
    private bool _isStoppingPlayback = false;
    private bool _isPlaybackStarted = false;
    private readonly object _startGuard = new();
    private Task? _captureStartTask = null;
    private Task? _playbackStartTask = null;
    private bool _isDisposed = false;
    private volatile bool _isMuted = false;
    public bool IsMuted => _isMuted;

    private AudioFormat? _sourceFormat;   // Outgoing (encode) format negotiated with remote
    private AudioFormat? _sinkFormat;     // Incoming (decode) format negotiated with remote
    private ICodecSession? _encodeSession;  // Owned by adapter; disposed on SetAudioSourceFormat / Dispose
    private ICodecSession? _decodeSession;
    private readonly object _encodeSessionLock = new();
    private readonly object _decodeSessionLock = new();

    // Codecs we advertise, taken from the registry in registry order.
    private List<AudioFormat> _supportedFormats;
    /// <summary>
    /// A separate copy, so restricting the source list never narrows the sink list and the reverse.
    /// </summary>
    private List<AudioFormat> _supportedSinkFormats;

    // Frame timing (wall-clock):
    //   Opus   = 20ms @ 48kHz → RTP timestamp increment 960
    //   G.729  = 20ms @  8kHz → RTP timestamp increment 160
    //   G.722  = 20ms @ 16kHz → RTP timestamp increment 320
    // The capture rate is resolved from the active codec in StartAudioCaptureCore via GetCaptureSampleRate().
    private const int FRAME_DURATION_MS = 20;

    // Frame assembly: captured PCM is buffered and cut into fixed 20 ms frames
    // before encoding; any leftover is kept for the next callback.
    // StartAudioCaptureCore recomputes the frame size from the active codec.
    private byte[] _framingBuffer = Array.Empty<byte>();
    private readonly object _framingLock = new();
    /// <summary>Fallback sample rate used when no codec session is resolved.</summary>
    private const int FALLBACK_SAMPLE_RATE = 8000;        // G.711 default — used before negotiation completes
    private int _framingCount;
    private int _framingFrameSizeBytes;

    // Stats
    private int _samplesCaptured = 0;
    private int _samplesDroppedNoSubscriber = 0;
    private int _samplesDroppedNoSession = 0;
    private bool _firstSubscriberWarningLogged = false;
    private int _rtpPacketsReceived = 0;

    // Send-error safety: sending throws ArgumentException when there is no remote
    // endpoint. We track consecutive send failures and back off.
    private int _consecutiveSendErrors = 0;
    private bool _pausedBySendErrors = false;
    private const int MAX_SEND_ERRORS_BEFORE_PAUSE = 10;

    public AudioServiceAdapter(IAudioService audioService, ICodecRegistry codecs, ILogger? logger = null)
    {
        _audioService = audioService ?? throw new ArgumentNullException(nameof(audioService));
        _codecs = codecs ?? throw new ArgumentNullException(nameof(codecs));
        _logger = logger;
        // Keeps registry order and only audio codecs. This order is what gets offered in the SDP.
        _supportedFormats = _codecs.Available.Where(c => c.IsAudio).Select(c => c.ToAudioFormat()).ToList();
        _supportedSinkFormats = _supportedFormats.ToList();
        _logger?.LogDebug("[AUDIO-ADAPTER] Created with {Count} default audio formats from registry", _supportedFormats.Count);
    }

    /// <summary>
    /// Clear send-error latch. Call when a new RTP leg is ready (e.g. after
    /// remote RTP learn) so audio can flow again after a transient pause.
    /// </summary>
    public void ResetSendErrorLatch()
    {
        _consecutiveSendErrors = 0;
        if (_pausedBySendErrors)
        {
            _pausedBySendErrors = false;
            IsAudioSourcePausedInternal = false;
            _logger?.LogInformation("[AUDIO-ADAPTER] Send-error pause cleared — audio source resumed");
        }
    }

    /// <summary>
    /// Monotonic token identifying the current audio session. Bumped by
    /// <see cref="BeginAudioSessionAsync"/> so the engine can detect "this
    /// start task belongs to a session that's already been torn down or
    /// replaced" via <see cref="IsCurrentAudioSession"/>.
    /// </summary>
    private long _audioSessionToken;

    /// <summary>
    /// Reset transient audio state, prepare for a new call (token bump).
    /// Stops any prior capture/playback first so we are guaranteed to be
    /// starting from a clean slate. The returned token is captured by the
    /// caller's start task — when the start task later wants to log/raise
    /// errors, it compares the token to
    /// <see cref="IsCurrentAudioSession"/>(token) and silently skips if the
    /// session has changed.
    /// </summary>
    public async Task<long> BeginAudioSessionAsync()
    {
        // Stopping comes first so no capture callback or playback write runs against state that is
        // being reset below.
        await StopAudioCapture();
        await StopAudioPlayback();

        // Stream state is reset but the sessions are kept. The negotiated codecs carry over into
        // the next call.
        lock (_encodeSessionLock) _encodeSession?.ResetStreamState();
        lock (_decodeSessionLock) _decodeSession?.ResetStreamState();
        _isMuted = false;
        IsAudioSourcePausedInternal = false;
        _pausedBySendErrors = false;
        _consecutiveSendErrors = 0;
        _samplesDroppedNoSubscriber = 0;
        _samplesDroppedNoSession = 0;
        _firstSubscriberWarningLogged = false;
        lock (_framingLock) _framingCount = 0;

        // The token changes only after the reset, so a start task that read the old token is
        // recognised as stale.
        return Interlocked.Increment(ref _audioSessionToken);
    }

    /// <summary>
    /// True if the supplied token still matches the active session.
    /// </summary>
    public bool IsCurrentAudioSession(long token)
        => Interlocked.Read(ref _audioSessionToken) == token;

    /// <summary>Fires when capture or playback fails to start. Payload = error text and the session token.</summary>
    public event Action<string, long>? OnFatalAudioStartError;

    // IAudioSource events
    public event EncodedSampleDelegate? OnAudioSourceEncodedSample;
    public event RawAudioSampleDelegate? OnAudioSourceRawSample;
    public event SourceErrorDelegate? OnAudioSourceError;
    public event Action<EncodedAudioFrame>? OnAudioSourceEncodedFrameReady;

    // IAudioSink events
    public event SourceErrorDelegate? OnAudioSinkError;

    #region IAudioSource Implementation

    public List<AudioFormat> GetAudioSourceFormats() => _supportedFormats.ToList();

    public bool HasEncodedAudioSubscribers()
        => OnAudioSourceEncodedSample != null || OnAudioSourceEncodedFrameReady != null;

    public bool IsAudioSourcePaused() => IsAudioSourcePausedInternal;
    private bool IsAudioSourcePausedInternal { get; set; } = false;

    /// <summary>
    /// Filters narrow the current list, so repeated calls stack. If a filter removes everything,
    /// the full registry list comes back rather than leaving nothing to offer.
    /// </summary>
    public void RestrictFormats(Func<AudioFormat, bool> filter)
    {
        if (filter == null)
        {
            _logger?.LogWarning("[AUDIO-ADAPTER] RestrictFormats called with null filter - ignoring");
            return;
        }

        var originalCount = _supportedFormats.Count;
        _supportedFormats = _supportedFormats.Where(filter).ToList();
        
        _logger?.LogDebug("[AUDIO-ADAPTER] RestrictFormats applied - {OriginalCount} -> {NewCount} formats",
            originalCount, _supportedFormats.Count);

        if (_supportedFormats.Count == 0)
        {
            _logger?.LogError("[AUDIO-ADAPTER] All audio formats were filtered out - restoring registry defaults");
            _supportedFormats = _codecs.Available.Where(c => c.IsAudio).Select(c => c.ToAudioFormat()).ToList();
        }
    }

    /// <summary>
    /// Replaces the encode session only when payload type or codec differs. Any other AudioFormat
    /// field changing alone keeps the old session.
    /// </summary>
    public void SetAudioSourceFormat(AudioFormat audioFormat)
    {
        lock (_encodeSessionLock)
        {
            // Skip re-negotiation when the same format is already active — disposing
            // and recreating the encode session on every repeated SDP answer
            // would reset codec stream state mid-call.
            if (_encodeSession != null
                && _sourceFormat is { } prev
                && prev.FormatID == audioFormat.FormatID
                && prev.Codec == audioFormat.Codec)
            {
                _logger?.LogDebug(
                    "[AUDIO-ADAPTER] Audio source format unchanged (PT:{Pt} {Name}) — keeping existing session",
                    audioFormat.FormatID, audioFormat.FormatName);
                return;
            }

            _sourceFormat = audioFormat;
            // Set from the SDP clock rate even when the codec cannot be resolved.
            ActiveSourceSampleRate = audioFormat.ClockRate;

            // Replace the encode session with one bound to the newly negotiated
            // format. If the codec is unknown we leave the session null and
            // EncodeAndEmitFrame will log + drop packets — surfaces the negotiation
            // failure rather than silently emitting mismatched RTP.
            _encodeSession?.Dispose();
            // An unresolved format leaves _encodeSession null. Frames are then counted and dropped
            // in EncodeAndEmitFrame.
            var def = _codecs.Resolve(audioFormat);
            _encodeSession = def?.CreateSession(_logger);

            _logger?.LogInformation(
                "[AUDIO-ADAPTER] Audio source format set - PT:{Pt} Name:{Name} ClockRate:{Rate} Resolved:{Resolved}",
                audioFormat.FormatID,
                audioFormat.FormatName,
                audioFormat.ClockRate,
                def?.Name ?? "<unresolved>");
        }
    }

    public Task StartAudio() => StartAudioCapture();
    public Task PauseAudio()
    {
        IsAudioSourcePausedInternal = true;
        _logger?.LogDebug("[AUDIO-ADAPTER] Audio source paused");
        return Task.CompletedTask;
    }
    /// <summary>
    /// Also clears the send-error latch, so a manual resume retries sending instead of returning at
    /// the error check.
    /// </summary>
    public Task ResumeAudio()
    {
        IsAudioSourcePausedInternal = false;
        _consecutiveSendErrors = 0;
        _pausedBySendErrors = false;
        _logger?.LogDebug("[AUDIO-ADAPTER] Audio source resumed");
        return Task.CompletedTask;
    }
    public Task CloseAudio() => StopAudioCapture();

    #endregion

    #region IAudioSink Implementation

    public List<AudioFormat> GetAudioSinkFormats() => _supportedSinkFormats.ToList();


    public void RestrictFormats(Func<AudioFormat, bool> filter, IAudioSink audioSink)
    {
        if (filter == null)
        {
            _logger?.LogWarning("[AUDIO-ADAPTER] RestrictFormats (sink) called with null filter - ignoring");
            return;
        }

        var originalCount = _supportedSinkFormats.Count;
        _supportedSinkFormats = _supportedSinkFormats.Where(filter).ToList();
        
        _logger?.LogDebug("[AUDIO-ADAPTER] RestrictFormats (sink) applied - {OriginalCount} -> {NewCount} formats",
            originalCount, _supportedSinkFormats.Count);

        if (_supportedSinkFormats.Count == 0)
        {
            _logger?.LogError("[AUDIO-ADAPTER] All audio sink formats were filtered out - restoring registry defaults");
            _supportedSinkFormats = _codecs.Available.Where(c => c.IsAudio).Select(c => c.ToAudioFormat()).ToList();
        }
    }

    /// <summary>
    /// Mirrors SetAudioSourceFormat for the decode side. The same format keeps the session and its
    /// stream state.
    /// </summary>
    public void SetAudioSinkFormat(AudioFormat audioFormat)
    {
        lock (_decodeSessionLock)
        {
            if (_decodeSession != null
                && _sinkFormat is { } prev
                && prev.FormatID == audioFormat.FormatID
                && prev.Codec == audioFormat.Codec)
            {
                _logger?.LogDebug(
                    "[AUDIO-ADAPTER] Audio sink format unchanged (PT:{Pt} {Name}) — keeping existing session",
                    audioFormat.FormatID, audioFormat.FormatName);
                return;
            }

            _sinkFormat = audioFormat;
            ActiveSinkSampleRate = audioFormat.ClockRate;

            _decodeSession?.Dispose();
            var def = _codecs.Resolve(audioFormat);
            // A null session here makes GotAudioRtp fall back to the encode session.
            _decodeSession = def?.CreateSession(_logger);

            _logger?.LogInformation(
                "[AUDIO-ADAPTER] Audio sink format set - PT:{Pt} Name:{Name} ClockRate:{Rate} Resolved:{Resolved}",
                audioFormat.FormatID,
                audioFormat.FormatName,
                audioFormat.ClockRate,
                def?.Name ?? "<unresolved>");
        }
    }

    public Task StartAudioSink() => StartAudioPlayback();
    public Task PauseAudioSink()
    {
        _logger?.LogDebug("[AUDIO-ADAPTER] Audio sink paused");
        return Task.CompletedTask;
    }
    public Task ResumeAudioSink()
    {
        _logger?.LogDebug("[AUDIO-ADAPTER] Audio sink resumed");
        return Task.CompletedTask;
    }
    public Task CloseAudioSink() => StopAudioPlayback();

    #endregion

    #region Audio Capture (IAudioService → IAudioSource)

    /// <summary>
    /// Before negotiation this gives 8000 Hz, so a capture started early runs at the fallback rate
    /// even if a wideband codec is later chosen.
    /// </summary>
    private int GetCaptureSampleRate() => _encodeSession?.Definition.PcmSampleRate ?? FALLBACK_SAMPLE_RATE;
    /// <summary>
    /// Prefers the decode codec, then the encode codec, then the fallback rate.
    /// </summary>
    private int GetPlaybackSampleRate() => _decodeSession?.Definition.PcmSampleRate ?? _encodeSession?.Definition.PcmSampleRate ?? FALLBACK_SAMPLE_RATE;

    /// <summary>
    /// A duplicate call while starting or started returns the in-flight task, so all callers
    /// observe the same success or failure.
    /// </summary>
    private Task StartAudioCapture()
    {
        lock (_startGuard)
        {
            if (_isStarted || _isStartingCapture)
            {
                _logger?.LogWarning("[AUDIO-ADAPTER] Audio capture already started or starting — ignoring duplicate");
                return _captureStartTask ?? Task.CompletedTask;
            }
            _isStartingCapture = true;
            _captureStartTask = StartAudioCaptureCore();
            return _captureStartTask;
        }
    }

    /// <summary>
    /// Inner body of StartAudioCapture. Wrapped by StartAudioCapture so
    /// re-entrant start requests share a single capture session.
    /// Recomputes the per-callback frame size (sample_rate * 20ms * 2 bytes/sample)
    /// from the active session's PCM sample rate.
    /// </summary>
    private async Task StartAudioCaptureCore()
    {
        // The token is read at start, so errors raised later are tagged with the session that
        // began this start.
        var sessionToken = Interlocked.Read(ref _audioSessionToken);
        try
        {
            var captureSampleRate = GetCaptureSampleRate();
            // Bytes per 20 ms of 16-bit mono PCM. At 48000 Hz: 48 * 20 * 2 = 1920 bytes. At 8000
            // Hz: 8 * 20 * 2 = 320. The integer division assumes a rate that is a whole number of
            // kHz.
            _framingFrameSizeBytes = (captureSampleRate / 1000) * FRAME_DURATION_MS * 2;

            // Clear send-error latch before arming a new capture so that a
            // previous call's RTP failures don't silently suppress audio from
            // the start.
            ResetSendErrorLatch();
            lock (_framingLock) _framingCount = 0;

            _logger?.LogInformation(
                "[AUDIO-ADAPTER] Starting capture at {SampleRate}Hz for codec {Codec} (frame size {FrameBytes} bytes)",
                captureSampleRate,
                _encodeSession?.Definition.Name ?? "unknown",
                _framingFrameSizeBytes);

            // _isStarted stays false if this throws. A later StartAudioCapture can then try again.
            await _audioService.StartCaptureAsync(captureSampleRate, OnAudioCaptured);
            // Only mark started once the underlying capture service actually
            // confirms it's running. Fatal failures are reported explicitly
            // so callers can abort instead of silently succeeding with a dead
            // pipeline.
            _isStarted = true;
            _logger?.LogInformation("[AUDIO-ADAPTER] Audio capture started at {SampleRate}Hz", captureSampleRate);
        }
        catch (Exception ex)
        {
            _logger?.LogError(ex, "[AUDIO-ADAPTER] Failed to start audio capture");
            OnAudioSourceError?.Invoke($"Failed to start audio capture: {ex.Message}");
            OnFatalAudioStartError?.Invoke($"Failed to start audio capture: {ex.Message}", sessionToken);
            // Rethrown so the shared start task faults for every caller awaiting it.
            throw;
        }
        finally
        {
            // Cleared in finally so a failed start does not block every later start.
            lock (_startGuard) { _isStartingCapture = false; }
        }
    }

    /// <summary>
    /// A second stop while one is running returns at once. It does not wait for the first stop to
    /// finish.
    /// </summary>
    private async Task StopAudioCapture()
    {
        lock (_startGuard)
        {
            // Re-entrancy guard: skip overlapping duplicate stop requests so
            // there's only one stop in flight per teardown.
            if (_isStoppingCapture) return;
            _isStoppingCapture = true;
        }
        try
        {
            // If a capture start task is currently in flight, wait for it to
            // finish before requesting stop. Otherwise the stop request can race
            // ahead of start, leaving the underlying capture session in
            // whatever half-started state it was in.
            Task? pending;
            lock (_startGuard) { pending = _captureStartTask; }
            if (pending is { IsCompleted: false })
            {
                // Waits at most 5 seconds. After that, stop proceeds even if start is still
                // running.
                try { await pending.WaitAsync(TimeSpan.FromSeconds(5)); }
                catch (Exception ex) { _logger?.LogWarning(ex, "[AUDIO-ADAPTER] In-flight capture start did not complete cleanly"); }
            }

            await _audioService.StopCaptureAsync();
            _isStarted = false;
            // Leftover partial frame bytes from this capture are discarded so they cannot prefix
            // the next call's audio.
            lock (_framingLock) _framingCount = 0;
            lock (_startGuard) { _captureStartTask = null; }
            _logger?.LogInformation("[AUDIO-ADAPTER] Audio capture stopped");
        }
        catch (Exception ex)
        {
            _logger?.LogError(ex, "[AUDIO-ADAPTER] Error stopping audio capture");
            OnAudioSourceError?.Invoke($"Failed to stop audio capture: {ex.Message}");
        }
        finally
        {
            lock (_startGuard) { _isStoppingCapture = false; }
        }
    }

    /// <summary>
    /// Called when PCM 16-bit audio is captured from the microphone.
    /// Frames the buffer to the active codec's frame size, encodes via the
    /// adapter-owned <see cref="ICodecSession"/>, and emits the RTP payload.
    /// </summary>
    private void OnAudioCaptured(byte[] audioData)
    {
        // Exceptions are caught here so a failure never propagates into the audio service's
        // capture callback.
        try
        {
            if (_isDisposed || IsAudioSourcePausedInternal || audioData == null || audioData.Length == 0)
                return;
            // Mute zeroes the captured buffer but is applied before injection. Injected PCM still
            // replaces it and is sent while muted.
            if (_isMuted) Array.Clear(audioData, 0, audioData.Length);

            // Check if there's an injected PCM packet waiting
            var injected = TakeInjection(audioData.Length);
            if (injected != null) audioData = injected;

            // No frame size yet — pass the buffer through unframed.
            if (_framingFrameSizeBytes <= 0) { EncodeAndEmitFrame(audioData); return; }

            // One callback can yield zero, one or several 20 ms frames depending on the callback
            // size.
            foreach (var frame in DrainFrames(audioData))
                EncodeAndEmitFrame(frame);
        }
        catch (Exception ex)
        {
            _logger?.LogError(ex, "[AUDIO-ADAPTER] Error processing captured audio");
            OnAudioSourceError?.Invoke($"Error processing audio: {ex.Message}");
        }
    }

    /// <summary>
    /// Append <paramref name="incoming"/> to the internal buffer and return
    /// any complete fixed-size frames. Trailing remainder is preserved for
    /// the next call. Locked because the capture callback may arrive
    /// on a non-main thread.
    /// </summary>
    private List<byte[]> DrainFrames(byte[] incoming)
    {
        var frames = new List<byte[]>();
        lock (_framingLock)
        {
            // need is the total buffered bytes after this append. It becomes the new
            // _framingCount.
            var need = _framingCount + incoming.Length;
            if (_framingBuffer.Length < need)
            {
                // Grows to at least four frames, so small steady callbacks do not reallocate each
                // time.
                var grown = new byte[Math.Max(need, _framingFrameSizeBytes * 4)];
                Buffer.BlockCopy(_framingBuffer, 0, grown, 0, _framingCount);
                _framingBuffer = grown;
            }
            Buffer.BlockCopy(incoming, 0, _framingBuffer, _framingCount, incoming.Length);
            _framingCount = need;

            var offset = 0;
            // With 1920-byte frames and 4000 bytes buffered, this cuts two frames and keeps 160
            // bytes.
            while (_framingCount - offset >= _framingFrameSizeBytes)
            {
                var frame = new byte[_framingFrameSizeBytes];
                Buffer.BlockCopy(_framingBuffer, offset, frame, 0, _framingFrameSizeBytes);
                frames.Add(frame);
                offset += _framingFrameSizeBytes;
            }
            if (offset > 0)
            {
                _framingCount -= offset;
                // The remainder moves to the front so the next append continues directly after it.
                if (_framingCount > 0)
                    Buffer.BlockCopy(_framingBuffer, offset, _framingBuffer, 0, _framingCount);
            }
        }
        return frames;
    }

    private void EncodeAndEmitFrame(byte[] frame)
    {
        // Counts frames, not PCM samples, despite the name.
        _samplesCaptured++;

        // No RTP subscriber: count and drop the frame. After a sustained run of
        // drops, stop capture instead of pumping into a void.
        if (!HasEncodedAudioSubscribers())
        {
            _samplesDroppedNoSubscriber++;
            if (!_firstSubscriberWarningLogged)
            {
                _firstSubscriberWarningLogged = true;
                _logger?.LogWarning(
                    "[AUDIO-ADAPTER] Audio captured but no RTP subscriber - samples being dropped. " +
                    "This may indicate audio capture started before media session was ready.");
            }
            // Reports every 50th drop. At 20 ms per frame, 50 frames is one second.
            if (_samplesDroppedNoSubscriber % 50 == 0)
            {
                _logger?.LogWarning(
                    "[AUDIO-ADAPTER] Dropped {Dropped} audio samples (no RTP subscriber)",
                    _samplesDroppedNoSubscriber);
                // 150 consecutive drops (~3s): stop capture. Allow headroom for a
                // brief subscriber race.
                if (_samplesDroppedNoSubscriber >= 150)
                {
                    _logger?.LogWarning(
                        "[AUDIO-ADAPTER] Stopping audio capture after {Count} dropped samples with no subscriber (stale post-call engine)",
                        _samplesDroppedNoSubscriber);
                    // Runs on the thread pool so the capture callback is not blocked waiting for
                    // the backend to stop.
                    _ = Task.Run(StopAudioCapture);
                }
            }
            return;
        }
        // A subscriber appearing resets the drop count. The 150-frame stop counts only an unbroken
        // run of drops.
        if (_firstSubscriberWarningLogged && _samplesDroppedNoSubscriber > 0)
        {
            _logger?.LogInformation(
                "[AUDIO-ADAPTER] RTP subscriber connected - audio transmission starting (previously dropped {Dropped} samples)",
                _samplesDroppedNoSubscriber);
            _firstSubscriberWarningLogged = false;
            _samplesDroppedNoSubscriber = 0;
        }

        // Back off after repeated send failures instead of re-arming the flood.
        if (_consecutiveSendErrors >= MAX_SEND_ERRORS_BEFORE_PAUSE)
        {
            return;
        }

        // Snapshot the session under the lock then encode. The session is only
        // mutated by SetAudioSourceFormat (called on negotiation) so a single
        // snapshot per frame is fine.
        byte[] compressed;
        ICodecDefinition def;
        // Encoding happens inside the lock, so SetAudioSourceFormat cannot dispose the session
        // mid-encode.
        lock (_encodeSessionLock)
        {
            var session = _encodeSession;
            if (session is null)
            {
                _samplesDroppedNoSession++;
                // Logs the first five drops, then every 50th, to limit log volume.
                if (_samplesDroppedNoSession <= 5 || _samplesDroppedNoSession % 50 == 0)
                {
                    _logger?.LogWarning(
                        "[AUDIO-ADAPTER] No encode session — dropping frame (count: {Count}). Source format set: {HasFormat}",
                        _samplesDroppedNoSession, _sourceFormat.HasValue);
                }
                return;
            }
            def = session.Definition;
            compressed = session.Encode(frame);
        }
        // A zero-length result means no packet is sent and the send-error count is left unchanged.
        if (compressed.Length == 0) return;   // encoder swallowed the frame (DTX, transient)

        try
        {
            // Wall-clock duration → RTP timestamp units, based on the codec's
            // RTP clock rate. Timestamp must match wall-clock or the remote's
            // playout scheduler drifts.
            var timestampDelta = (uint)((def.RtpClockRate / 1000) * FRAME_DURATION_MS);

            if (_samplesCaptured <= 5)
            {
                _logger?.LogInformation(
                    "[AUDIO-RTP] Packet #{Seq}: PT={PT} durationRtpUnits={Duration} encodedBytes={Bytes} pcmFrameBytes={Frame} codec={Codec}",
                    _samplesCaptured, _sourceFormat?.FormatID ?? -1, timestampDelta, compressed.Length, frame.Length, def.Name);
            }

            OnAudioSourceEncodedSample?.Invoke(timestampDelta, compressed);
            // Any successful send resets the run, so only consecutive failures count toward the
            // pause.
            _consecutiveSendErrors = 0;
        }
        catch (ArgumentException)
        {
            // Sending throws ArgumentException when the remote endpoint hasn't
            // been learned yet or there is no RTP destination for this adapter.
            _consecutiveSendErrors++;
            // Warns on the first failure and again when the limit is reached. Failures in between
            // are silent.
            if (_consecutiveSendErrors == 1)
            {
                _logger?.LogWarning(
                    "[AUDIO-ADAPTER] RTP send failed (no destination endpoint) — " +
                    "will suppress after {Max} consecutive failures", MAX_SEND_ERRORS_BEFORE_PAUSE);
            }
            else if (_consecutiveSendErrors == MAX_SEND_ERRORS_BEFORE_PAUSE)
            {
                _logger?.LogWarning(
                    "[AUDIO-ADAPTER] {Count} consecutive RTP send failures — pausing audio capture to prevent error flood",
                    _consecutiveSendErrors);
                // This flag lets ResetSendErrorLatch tell an error pause from a pause requested
                // through PauseAudio.
                _pausedBySendErrors = true;
                IsAudioSourcePausedInternal = true;
            }
        }
    }

    public Task SetMutedAsync(bool muted)
    {
        _isMuted = muted;
        _logger?.LogInformation("[AUDIO-ADAPTER] Microphone mute set to {Muted}", muted);
        return Task.CompletedTask;
    }

    public void ExternalAudioSourceRawSample(AudioSamplingRatesEnum samplingRate, uint durationMilliseconds, short[] sample)
    {
        _logger?.LogDebug("[AUDIO-ADAPTER] ExternalAudioSourceRawSample called (not implemented)");
    }

    #endregion

    #region Audio Playback (IAudioSink → IAudioService)
    /// <summary>
    /// Same single-flight rule as StartAudioCapture, but with separate flags and a separate task.
    /// </summary>
    private Task StartAudioPlayback()
    {
        lock (_startGuard)
        {
            if (_isPlaybackStarted || _isStartingPlayback)
            {
                _logger?.LogWarning("[AUDIO-ADAPTER] Audio playback already started or starting — ignoring duplicate");
                return _playbackStartTask ?? Task.CompletedTask;
            }
            _isStartingPlayback = true;
            _playbackStartTask = StartAudioPlaybackCore();
            return _playbackStartTask;
        }
    }

    private async Task StartAudioPlaybackCore()
    {
        // Read at start so a late failure carries the token of the session that began this start.
        var sessionToken = Interlocked.Read(ref _audioSessionToken);
        try
        {
            var playbackSampleRate = GetPlaybackSampleRate();
            var codecName = _decodeSession?.Definition.Name ?? _encodeSession?.Definition.Name ?? "unknown";
            _logger?.LogInformation("[AUDIO-ADAPTER] Starting playback at {SampleRate}Hz for codec {Codec}",
                playbackSampleRate, codecName);
            await _audioService.StartPlaybackAsync(playbackSampleRate);
            _isPlaybackStarted = true;
            _logger?.LogInformation("[AUDIO-ADAPTER] Audio playback started at {SampleRate}Hz", playbackSampleRate);
        }
        catch (Exception ex)
        {
            _logger?.LogError(ex, "[AUDIO-ADAPTER] Failed to start audio playback");
            OnAudioSinkError?.Invoke($"Failed to start audio playback: {ex.Message}");
            OnFatalAudioStartError?.Invoke($"Failed to start audio playback: {ex.Message}", sessionToken);
            throw;
        }
        finally
        {
            lock (_startGuard) { _isStartingPlayback = false; }
        }
    }

    private async Task StopAudioPlayback()
    {
        lock (_startGuard)
        {
            if (_isStoppingPlayback) return;
            _isStoppingPlayback = true;
        }
        try
        {
            Task? pending;
            lock (_startGuard) { pending = _playbackStartTask; }
            if (pending is { IsCompleted: false })
            {
                // Same 5-second bound as capture. Stop runs even if start never finished.
                try { await pending.WaitAsync(TimeSpan.FromSeconds(5)); }
                catch (Exception ex) { _logger?.LogWarning(ex, "[AUDIO-ADAPTER] In-flight playback start did not complete cleanly"); }
            }

            await _audioService.StopPlaybackAsync();
            _isPlaybackStarted = false;
            lock (_startGuard) { _playbackStartTask = null; }
            _logger?.LogInformation("[AUDIO-ADAPTER] Audio playback stopped");
        }
        catch (Exception ex)
        {
            _logger?.LogError(ex, "[AUDIO-ADAPTER] Error stopping audio playback");
            OnAudioSinkError?.Invoke($"Failed to stop audio playback: {ex.Message}");
        }
        finally
        {
            lock (_startGuard) { _isStoppingPlayback = false; }
        }
    }

    /// <summary>
    /// Called for each incoming RTP audio packet (UDP level).
    /// Decodes the packet using the adapter-owned <see cref="ICodecSession"/>
    /// (resolved from the negotiated PT) and writes the resulting PCM to the
    /// playback queue.
    /// </summary>
    public void GotAudioRtp(System.Net.IPEndPoint remoteEndPoint, uint ssrc, uint seqnum, uint timestamp, int payloadID, bool marker, byte[] payload)
    {
        try
        {
            if (_isDisposed || payload == null || payload.Length == 0) return;

            _rtpPacketsReceived++;

            // Telephone-event packets (PT 101/102) are not audio — unless the
            // negotiated sink format itself uses that PT.
            var isSinkPayload = _sinkFormat.HasValue && payloadID == _sinkFormat.Value.FormatID;
            // PT 101 and 102 are treated as telephone events only when they are not the negotiated
            // audio payload type.
            if (!isSinkPayload && (payloadID == 101 || payloadID == 102))
            {
                if (_rtpPacketsReceived <= 5)
                    _logger?.LogDebug("[AUDIO-ADAPTER] Telephone-event RTP packet ignored at adapter level (PT={PT})", payloadID);
                return;
            }

            byte[]? decoded = null;
            lock (_decodeSessionLock)
            {
                if (_decodeSession != null)
                    decoded = _decodeSession.Decode(payload, (ushort)seqnum);
            }

            // No sink session — likely an early arrival before SetAudioSinkFormat
            // landed, or a codec we couldn't resolve. Use the encode session as
            // a same-format fallback rather than dropping the packet on the floor.
            if (decoded == null)
            {
                lock (_encodeSessionLock)
                {
                    if (_encodeSession is null)
                    {
                        if (_rtpPacketsReceived <= 5)
                            _logger?.LogWarning("[AUDIO-ADAPTER] No decode session yet, dropping RTP packet (PT={PT})", payloadID);
                        return;
                    }
                    decoded = _encodeSession.Decode(payload, (ushort)seqnum);
                }
            }

            // PLC / encoder discontinuity returned empty — nothing to play.
            if (decoded.Length == 0) return;

            // Invoke the PCM tap; a failing subscriber must not stop playback.
            var tap = ReceivedPcmTap;
            if (tap != null)
            {
                // Reports the negotiated clock rate, or 8000 before the sink format is set.
                try { tap(decoded, ActiveSinkSampleRate > 0 ? ActiveSinkSampleRate : FALLBACK_SAMPLE_RATE); }
                catch { }
            }
            // The returned task is not awaited. This catch sees only exceptions thrown
            // synchronously.
            try { _audioService.WritePlaybackDataAsync(decoded); }
            catch (Exception ex) { _logger?.LogError(ex, "[AUDIO-ADAPTER] Error writing decoded audio to playback queue"); }
        }
        catch (Exception ex)
        {
            _logger?.LogError(ex, "[AUDIO-ADAPTER] Error processing RTP audio for playback");
            OnAudioSinkError?.Invoke($"Error processing audio: {ex.Message}");
        }
    }

    public void GotEncodedMediaFrame(EncodedAudioFrame frame)
    {
        try
        {
            _logger?.LogDebug("[AUDIO-ADAPTER] GotEncodedMediaFrame called (using GotAudioRtp for actual playback)");
        }
        catch (Exception ex)
        {
            _logger?.LogError(ex, "[AUDIO-ADAPTER] Error processing encoded media frame for playback");
            OnAudioSinkError?.Invoke($"Error processing audio frame: {ex.Message}");
        }
    }

    #endregion

    /// <summary>
    /// The disposed flag is set first, so capture and RTP callbacks arriving during teardown return
    /// early.
    /// </summary>
    public void Dispose()
    {
        if (_isDisposed) return;
        _isDisposed = true;
        try
        {
            // Stop both paths in parallel so a hung backend blocks teardown only once.
            Task.Run(() => Task.WhenAll(StopAudioCapture(), StopAudioPlayback())).GetAwaiter().GetResult();
            // Sessions are disposed only after capture and playback have stopped, so no callback
            // is still using them.
            lock (_encodeSessionLock) { _encodeSession?.Dispose(); _encodeSession = null; }
            lock (_decodeSessionLock) { _decodeSession?.Dispose(); _decodeSession = null; }
            _logger?.LogInformation(
                "[AUDIO-ADAPTER] AudioServiceAdapter disposed - Stats: Captured={Captured}, DroppedNoSubscriber={DroppedNoSub}, DroppedNoSession={DroppedNoSess}, RtpReceived={RtpReceived}",
                _samplesCaptured, _samplesDroppedNoSubscriber, _samplesDroppedNoSession, _rtpPacketsReceived);
        }
        catch (Exception ex)
        {
            _logger?.LogError(ex, "[AUDIO-ADAPTER] Error disposing AudioServiceAdapter");
        }
    }
}
