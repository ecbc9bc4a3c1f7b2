/*
 * Plays a call recording on Mac Catalyst through AVAudioPlayer. LoadAudioAsync reads the whole
 * file or download into memory and replaces any previous player. Play, Pause, Stop and Seek act on
 * that player. While playback runs, a repeating NSTimer reports the position through
 * PositionChanged. When the player reports it has finished, the timer stops and PlaybackCompleted
 * is raised.
 */
using AVFoundation;
using Foundation;
using Microsoft.Extensions.Logging;
using Softphone.Shared.Services;

namespace Softphone.Desktop.Platforms.MacCatalyst.Services;

public class MacRecordingPlayerService : IAudioPlayerService
{
    private AVAudioPlayer? _player;
    private readonly ILogger<MacRecordingPlayerService>? _logger;
    private NSTimer? _progressTimer;
    private bool _isDisposed;

    public event EventHandler<double>? PositionChanged;
    public event EventHandler? PlaybackCompleted;

    /// <summary>
    /// With nothing loaded, these report 0 seconds and not playing.
    /// </summary>
    public double CurrentPosition => _player?.CurrentTime ?? 0;
    public double Duration => _player?.Duration ?? 0;
    public bool IsPlaying => _player?.Playing ?? false;
    public bool IsSpeakerOutput => true; // Mac always plays through speaker
    public void SetSpeakerOutput(bool useSpeaker) { /* Mac uses system audio routing */ }

    public MacRecordingPlayerService(ILogger<MacRecordingPlayerService>? logger = null)
    {
        _logger = logger;
    }

    public async Task LoadAudioAsync(string url)
    {
        try
        {
            _logger?.LogDebug("Loading audio recording from {Url}", url);

            // Any current playback is stopped and the old player released before a new one is
            // built. If loading then fails, _player stays null.
            Stop();
            _player?.Dispose();
            _player = null;

            // Read the local file, or download the URL, to native NSData
            using var httpClient = new HttpClient();
            // A path that exists on disk is read directly. Any other string is treated as a URL
            // and downloaded in full before a player is created.
            var audioData = File.Exists(url) ? await File.ReadAllBytesAsync(url) : await httpClient.GetByteArrayAsync(url);
            NSError? error = null;
            var nsData = NSData.FromArray(audioData);

            _player = AVAudioPlayer.FromData(nsData, out error);

            // Either an NSError or a null player counts as failure. The exception thrown here is
            // caught below, logged and rethrown to the caller.
            if (error != null || _player == null)
            {
                _logger?.LogError("Failed to create player: {Error}", error?.LocalizedDescription);
                throw new Exception($"Failed to load audio: {error?.LocalizedDescription}");
            }

            // The finished handler is attached only after creation succeeds, so a failed load
            // leaves nothing subscribed.
            _player.PrepareToPlay();
            _player.FinishedPlaying += OnPlaybackFinished;

            _logger?.LogInformation("Audio recording loaded ({Duration}s)", Duration);
        }
        catch (Exception ex)
        {
            _logger?.LogError(ex, "Error loading audio recording from {Url}", url);
            throw;
        }
    }

    public void Play()
    {
        try
        {
            if (_player == null)
            {
                _logger?.LogWarning("Cannot play - no audio loaded");
                return;
            }
            _player.Play();
            // The timer is started after Play, so its first tick already sees Playing as true.
            StartProgressTimer();
        }
        catch (Exception ex)
        {
            _logger?.LogError(ex, "Error starting playback");
        }
    }

    public void Pause()
    {
        try
        {
            _player?.Pause();
            StopProgressTimer();
        }
        catch (Exception ex)
        {
            _logger?.LogError(ex, "Error pausing playback");
        }
    }

    public void Stop()
    {
        try
        {
            if (_player != null)
            {
                _player.Stop();
                // Rewinds to 0, unlike Pause, which keeps the current position.
                _player.CurrentTime = 0;
                StopProgressTimer();
            }
        }
        catch (Exception ex)
        {
            _logger?.LogError(ex, "Error stopping playback");
        }
    }

    public void Seek(double positionSeconds)
    {
        try
        {
            if (_player != null)
            {
                _player.CurrentTime = positionSeconds;
                // Raised directly because the timer reports only while playing. A seek while
                // paused still updates listeners.
                PositionChanged?.Invoke(this, positionSeconds);
            }
        }
        catch (Exception ex)
        {
            _logger?.LogError(ex, "Error seeking");
        }
    }

    private void StartProgressTimer()
    {
        // Stopping any existing timer first keeps repeated Play calls from leaving several timers
        // running.
        StopProgressTimer();
        // With a 100 ms interval, listeners get about ten updates a second, so roughly 300 over a
        // 30-second recording.
        _progressTimer = NSTimer.CreateRepeatingScheduledTimer(TimeSpan.FromMilliseconds(100), _ =>
        {
            if (_player?.Playing == true)
            {
                PositionChanged?.Invoke(this, CurrentPosition);
            }
        });
    }

    private void StopProgressTimer()
    {
        // Invalidate stops the timer from firing again before its native object is released.
        _progressTimer?.Invalidate();
        _progressTimer?.Dispose();
        _progressTimer = null;
    }

    private void OnPlaybackFinished(object? sender, AVStatusEventArgs e)
    {
        // The position is left where playback ended; only Stop rewinds it.
        StopProgressTimer();
        PlaybackCompleted?.Invoke(this, EventArgs.Empty);
    }

    public void Dispose()
    {
        // Repeated calls return early. Later calls simply return, and the finished handler is
        // detached before the player is stopped and released.
        if (_isDisposed) return;
        _isDisposed = true;

        StopProgressTimer();
        if (_player != null)
        {
            _player.FinishedPlaying -= OnPlaybackFinished;
            _player.Stop();
            _player.Dispose();
            _player = null;
        }
    }
}
