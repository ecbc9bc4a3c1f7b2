/*
 * Plays a looping ringtone through NAudio on a background task until StopRingtone cancels it.
 * StartRingtone creates a fresh CancellationTokenSource and starts a task that loops a WAV file
 * from Resources/Raw or, when that file is absent, a synthesized double ring; each pass creates a
 * WaveOutEvent, publishes it in _waveOut, polls until playback ends, disposes it and rests two
 * seconds. StopRingtone cancels the token and calls StopPlayback so the current device stops at
 * once instead of at the next poll. _lock guards _isPlaying, _ringCts and _waveOut, which both the
 * calling thread and the playback task touch.
 */
using NAudio.Wave;
using Microsoft.Extensions.Logging;

namespace Softphone.Desktop.Services
{
    /// <summary>
    /// Service for playing ringtone audio during incoming calls.
    /// Plays Resources/Raw/ringtone.wav in a loop, or a generated tone when the file is missing.
    /// Only one ringtone plays at a time.
    /// </summary>
    public class RingtoneService : IDisposable
    {
        private readonly ILogger<RingtoneService>? _logger;
        /// <summary>
        /// The output device of the current pass; written by the playback task and stopped,
        /// disposed and cleared by StopPlayback from either thread.
        /// </summary>
        private WaveOutEvent? _waveOut;
        /// <summary>
        /// Set by StartRingtone before the task starts, so a second start returns at once; cleared
        /// by StopRingtone or by the task's finally block.
        /// </summary>
        private bool _isPlaying;
        /// <summary>
        /// One source per ring; its identity tells a finishing task whether it is still the current
        /// ring.
        /// </summary>
        private CancellationTokenSource? _ringCts;
        private readonly object _lock = new();

        public RingtoneService(ILogger<RingtoneService>? logger = null)
        {
            _logger = logger;
        }

        /// <summary>
        /// Whether the ringtone is currently playing.
        /// </summary>
        public bool IsPlaying => _isPlaying;

        /// <summary>
        /// Starts the ringtone playing. If already playing, does nothing.
        /// </summary>
        public void StartRingtone()
        {
            CancellationTokenSource ringCts;
            lock (_lock)
            {
                if (_isPlaying) return;
                _isPlaying = true;
                _ringCts?.Dispose();
                _ringCts = new CancellationTokenSource();
                // Kept in a local so the task and its finally block refer to this ring's source
                // even after a later start replaces the field.
                ringCts = _ringCts;
            }

            var token = ringCts.Token;

            Task.Run(async () =>
            {
                try
                {
                    // Try loading ringtone.wav from Resources/Raw
                    var wavPath = Path.Combine(AppContext.BaseDirectory, "Resources", "Raw", "ringtone.wav");
                    if (File.Exists(wavPath))
                    {
                        await PlayFileLoopAsync(wavPath, token);
                    }
                    else
                    {
                        // Fallback: generate a simple tone programmatically
                        await PlayGeneratedRingtoneAsync(token);
                    }
                }
                catch (OperationCanceledException)
                {
                    // Expected when stopped
                }
                catch (Exception ex)
                {
                    _logger?.LogWarning(ex, "Error playing ringtone");
                }
                finally
                {
                    lock (_lock)
                    {
                        // Clears the flag only if no newer ring has replaced the source. Example:
                        // Stop then Start in quick succession; the old task's finally runs after
                        // the new ring began, and without this check it would mark the new ring
                        // stopped and let another Start launch a second overlapping task.
                        if (ReferenceEquals(_ringCts, ringCts))
                        {
                            _isPlaying = false;
                        }
                    }
                }
            });

            _logger?.LogInformation("Ringtone started");
        }

        /// <summary>
        /// Stops the ringtone immediately.
        /// </summary>
        public void StopRingtone()
        {
            CancellationTokenSource? ringCts;
            lock (_lock)
            {
                // Nothing to cancel when not playing, which also makes repeated stops cheap.
                if (!_isPlaying) return;
                ringCts = _ringCts;
            }

            try
            {
                // Cancel ends the task's delays and loops; StopPlayback halts the device now
                // rather than after the next 100 ms or 50 ms poll.
                ringCts?.Cancel();
                StopPlayback();
            }
            catch (Exception ex)
            {
                _logger?.LogWarning(ex, "Error stopping ringtone");
            }

            lock (_lock)
            {
                // Cleared without waiting for the task to finish; its finally then sees the same
                // source and clears the flag again.
                _isPlaying = false;
            }
            _logger?.LogInformation("Ringtone stopped");
        }

        /// <summary>
        /// Plays a WAV file in a loop with 2s rest between repetitions.
        /// </summary>
        private async Task PlayFileLoopAsync(string filePath, CancellationToken token)
        {
            while (!token.IsCancellationRequested)
            {
                // The file is reopened on each pass so playback restarts from the beginning, and
                // the reader is disposed at the end of the iteration.
                using var audioFile = new AudioFileReader(filePath);
                var waveOut = new WaveOutEvent();

                lock (_lock)
                {
                    // Published under the lock so a StopPlayback call from StopRingtone can reach
                    // this device.
                    _waveOut = waveOut;
                }

                waveOut.Init(audioFile);
                waveOut.Play();

                // Wait for file to finish or cancellation
                try
                {
                    // Leaves the loop when the device stops, at end of file or when stopped by
                    // StopPlayback, or when cancellation is requested.
                    while (waveOut.PlaybackState == PlaybackState.Playing && !token.IsCancellationRequested)
                    {
                        await Task.Delay(100, token);
                    }
                }
                catch (OperationCanceledException) { }

                // Releases this pass's device; if StopRingtone already did so, _waveOut is null
                // and this does nothing.
                StopPlayback();

                // Rest between loops (2 seconds of silence)
                if (!token.IsCancellationRequested)
                {
                    try
                    {
                        // A cancel during the rest breaks out at once instead of finishing the two
                        // seconds.
                        await Task.Delay(2000, token);
                    }
                    catch (OperationCanceledException) { break; }
                }
            }
        }

        /// <summary>
        /// Plays a generated sine wave ringtone (double-ring pattern).
        /// </summary>
        private async Task PlayGeneratedRingtoneAsync(CancellationToken token)
        {
            // Mono 16-bit PCM at 16 kHz, matching the WaveFormat built below and the two bytes per
            // sample GenerateDoubleRing writes.
            const int sampleRate = 16000;
            const double frequency = 400; // 400 Hz tone

            while (!token.IsCancellationRequested)
            {
                // Generate 1 second of audio: 400ms tone, 200ms silence, 400ms tone
                var samples = GenerateDoubleRing(sampleRate, frequency);
                // The PCM buffer is wrapped as a stream so RawSourceWaveStream can feed it to the
                // device with an explicit format, since the bytes carry no header.
                using var ms = new MemoryStream(samples);
                using var provider = new RawSourceWaveStream(ms, new WaveFormat(sampleRate, 16, 1));

                var waveOut = new WaveOutEvent();

                lock (_lock)
                {
                    _waveOut = waveOut;
                }

                waveOut.Init(provider);
                waveOut.Play();

                try
                {
                    while (waveOut.PlaybackState == PlaybackState.Playing && !token.IsCancellationRequested)
                    {
                        await Task.Delay(50, token);
                    }
                }
                catch (OperationCanceledException) { }

                StopPlayback();

                // Rest between loops
                if (!token.IsCancellationRequested)
                {
                    try
                    {
                        await Task.Delay(2000, token);
                    }
                    catch (OperationCanceledException) { break; }
                }
            }
        }

        /// <summary>
        /// Generates PCM audio for a double-ring pattern: tone-silence-tone.
        /// </summary>
        private static byte[] GenerateDoubleRing(int sampleRate, double frequency)
        {
            const int toneDurationMs = 400;
            const int silenceDurationMs = 200;
            // Multiplying before dividing keeps the integer result exact: 16000 × 400 / 1000 =
            // 6400 tone samples and 16000 × 200 / 1000 = 3200 silence samples, so the pattern is
            // 16000 samples, one second, in a 32000-byte buffer.
            var toneSamples = sampleRate * toneDurationMs / 1000;
            var silenceSamples = sampleRate * silenceDurationMs / 1000;

            var totalSamples = toneSamples + silenceSamples + toneSamples;
            var buffer = new byte[totalSamples * 2]; // 16-bit PCM = 2 bytes per sample

            var offset = 0;

            // First tone
            WriteTone(buffer, ref offset, toneSamples, sampleRate, frequency);

            // Silence gap
            WriteSilence(buffer, ref offset, silenceSamples);

            // Second tone
            WriteTone(buffer, ref offset, toneSamples, sampleRate, frequency);

            return buffer;
        }

        private static void WriteTone(byte[] buffer, ref int offset, int samples, int sampleRate, double frequency)
        {
            for (var i = 0; i < samples; i++)
            {
                var t = (double)i / sampleRate;
                // Peak 8000 of the 32767 maximum keeps the tone at about a quarter of full scale,
                // and t restarts at zero for each tone. Example: i = 10 gives t = 0.000625 s,
                // phase 2π × 400 × 0.000625 = π/2, so value is 8000.
                var value = (short)(8000 * Math.Sin(2 * Math.PI * frequency * t));
                // Low byte then high byte, the little-endian order 16-bit PCM uses; for negative
                // values the mask and arithmetic shift yield the two's-complement bytes.
                buffer[offset++] = (byte)(value & 0xFF);
                buffer[offset++] = (byte)((value >> 8) & 0xFF);
            }
        }

        private static void WriteSilence(byte[] buffer, ref int offset, int samples)
        {
            for (var i = 0; i < samples; i++)
            {
                buffer[offset++] = 0;
                buffer[offset++] = 0;
            }
        }

        private void StopPlayback()
        {
            lock (_lock)
            {
                // Stop comes before Dispose, and a failure is only logged, because clearing the
                // field afterwards is what lets the next pass or stop proceed.
                if (_waveOut is not null)
                {
                    try
                    {
                        _waveOut.Stop();
                        _waveOut.Dispose();
                    }
                    catch (Exception ex)
                    {
                        _logger?.LogDebug(ex, "Error stopping ringtone waveOut (non-fatal)");
                    }
                    _waveOut = null;
                }
            }
        }

        public void Dispose()
        {
            // Stopping first cancels the playback task before its token source is disposed below.
            StopRingtone();
            lock (_lock)
            {
                _ringCts?.Dispose();
                _ringCts = null;
            }
        }
    }
}
