using Microsoft.Extensions.Logging;
using Softphone.Shared.Models.Api;
using Softphone.Shared.Services.Interfaces;

namespace Softphone.Shared.Services;

/// <summary>
/// Title and subtitle shown for what is playing.
/// </summary>
public sealed class MediaMetadata
{
    public MediaMetadata(string title, string? subtitle = null)
    {
        Title = title;
        Subtitle = subtitle;
    }

    public string Title { get; }

    public string? Subtitle { get; }
}

/// <summary>
/// Raised when playback starts, pauses, stops or completes.
/// </summary>
public sealed class PlaybackStateChangedEventArgs : EventArgs
{
    public PlaybackStateChangedEventArgs(PlaybackState state)
    {
        State = state;
    }

    public PlaybackState State { get; }
}

/// <summary>
/// Raised as the play position moves; Progress runs from 0 to 1.
/// </summary>
public sealed class PlaybackProgressEventArgs : EventArgs
{
    public PlaybackProgressEventArgs(TimeSpan position, TimeSpan duration)
    {
        Position = position;
        Duration = duration;
        Progress = duration.TotalSeconds > 0 ? Math.Clamp(position.TotalSeconds / duration.TotalSeconds, 0, 1) : 0;
    }

    public TimeSpan Position { get; }

    public TimeSpan Duration { get; }

    public double Progress { get; }
}

/// <summary>
/// The one player the voicemail list, the greeting preview and the audio picker drive. It fetches
/// what is to be played (a voicemail's audio needs the extension's token, so it is downloaded to a
/// temporary file first) and hands it to the platform <see cref="IAudioPlayerService"/>.
/// </summary>
public class MediaPlaybackService
{
    private readonly IAudioPlayerService _player;
    private readonly IVoicemailService _voicemailService;
    private readonly ILogger<MediaPlaybackService>? _logger;
    private string? _tempFile;
    private PlaybackState _state = PlaybackState.Stopped;

    public MediaPlaybackService(
        IAudioPlayerService player,
        IVoicemailService voicemailService,
        ILogger<MediaPlaybackService>? logger = null)
    {
        _player = player;
        _voicemailService = voicemailService;
        _logger = logger;
        _player.PositionChanged += OnPositionChanged;
        _player.PlaybackCompleted += OnPlayerCompleted;
    }

    public event EventHandler<PlaybackStateChangedEventArgs>? PlaybackStateChanged;

    public event EventHandler<PlaybackProgressEventArgs>? PlaybackProgressChanged;

    public event EventHandler? PlaybackCompleted;

    /// <summary>The voicemail loaded by <see cref="LoadAsync"/>; null after a stop or another load.</summary>
    public VoicemailItemDto? CurrentVoicemail { get; private set; }

    public bool IsPlaying => _player.IsPlaying;

    /// <summary>The speed chosen by the user (1.0 = normal).</summary>
    public double PlaybackSpeed { get; private set; } = 1.0;

    /// <summary>
    /// Downloads a voicemail's audio with the extension's token, loads it and marks it read.
    /// </summary>
    public async Task LoadAsync(Guid extensionId, VoicemailItemDto item)
    {
        await StopAsync();
        await using var audio = await _voicemailService.DownloadVoicemailAudioAsync(extensionId, item.Id)
            ?? throw new InvalidOperationException("The voicemail audio could not be downloaded.");

        var path = Path.Combine(Path.GetTempPath(), $"voicemail-{item.Id:N}-{Guid.NewGuid():N}.wav");
        await using (var file = File.Create(path))
        {
            await audio.CopyToAsync(file);
        }

        await LoadUrlAsync(path, new MediaMetadata(item.CallerId, item.RecordedAt.ToLocalTime().ToString("g")));
        _tempFile = path;
        CurrentVoicemail = item;

        // Playing a voicemail counts as listening to it.
        if (!item.IsRead)
        {
            await _voicemailService.MarkAsListenedAsync(extensionId, item.Id);
            item.IsRead = true;
        }
    }

    /// <summary>
    /// Loads audio from a local file path or an http(s) URL the player can fetch itself.
    /// </summary>
    public async Task LoadUrlAsync(string url, MediaMetadata metadata)
    {
        if (string.IsNullOrWhiteSpace(url))
        {
            throw new ArgumentException("There is no audio to play.", nameof(url));
        }

        await StopAsync();
        DeleteTempFile();
        _logger?.LogDebug("Loading {Title} from {Url}", metadata.Title, url);
        await _player.LoadAudioAsync(url);
    }

    public Task PlayAsync()
    {
        _player.Play();
        SetState(PlaybackState.Playing);
        return Task.CompletedTask;
    }

    public Task PauseAsync()
    {
        _player.Pause();
        SetState(PlaybackState.Paused);
        return Task.CompletedTask;
    }

    public Task StopAsync()
    {
        if (_state is PlaybackState.Playing or PlaybackState.Paused)
        {
            _player.Stop();
            SetState(PlaybackState.Stopped);
        }
        CurrentVoicemail = null;
        return Task.CompletedTask;
    }

    public Task SkipForwardAsync(TimeSpan amount) => SeekToAsync(_player.CurrentPosition + amount.TotalSeconds);

    public Task SkipBackwardAsync(TimeSpan amount) => SeekToAsync(_player.CurrentPosition - amount.TotalSeconds);

    /// <summary>
    /// Records the chosen speed. The platform players play at normal speed; the value is kept so
    /// the next choice cycles from it.
    /// </summary>
    public Task SetPlaybackSpeedAsync(double speed)
    {
        PlaybackSpeed = speed;
        return Task.CompletedTask;
    }

    public void SetSpeakerOutput(bool useSpeaker) => _player.SetSpeakerOutput(useSpeaker);

    private Task SeekToAsync(double seconds)
    {
        var duration = _player.Duration;
        var target = Math.Clamp(seconds, 0, duration > 0 ? duration : 0);
        _player.Seek(target);
        RaiseProgress(target);
        return Task.CompletedTask;
    }

    private void OnPositionChanged(object? sender, double seconds) => RaiseProgress(seconds);

    private void RaiseProgress(double seconds) =>
        PlaybackProgressChanged?.Invoke(this, new PlaybackProgressEventArgs(
            TimeSpan.FromSeconds(seconds), TimeSpan.FromSeconds(_player.Duration)));

    private void OnPlayerCompleted(object? sender, EventArgs e)
    {
        SetState(PlaybackState.Completed);
        PlaybackCompleted?.Invoke(this, EventArgs.Empty);
    }

    private void SetState(PlaybackState state)
    {
        _state = state;
        PlaybackStateChanged?.Invoke(this, new PlaybackStateChangedEventArgs(state));
    }

    private void DeleteTempFile()
    {
        if (_tempFile is null)
        {
            return;
        }
        try
        {
            File.Delete(_tempFile);
        }
        catch (IOException ex)
        {
            _logger?.LogDebug(ex, "Could not delete {File}", _tempFile);
        }
        _tempFile = null;
    }
}
