using Microsoft.Extensions.Logging;
using Softphone.Shared.Models.Api;
using Softphone.Shared.Services.Interfaces;

namespace Softphone.Shared.Services;

/// <summary>
/// Plays voicemails, greetings and audio-library items through the platform's
/// <see cref="IAudioPlayerService"/>: loads a voicemail (its audio URL comes from the voicemail
/// service) or any URL/file, plays, pauses, stops and skips, and reports state, progress and the
/// end of playback. One instance is shared by the app, so loading new audio replaces the old.
/// </summary>
public class MediaPlaybackService
{
    private readonly IAudioPlayerService _player;
    private readonly IVoicemailService _voicemailService;
    private readonly ILogger<MediaPlaybackService>? _logger;

    public MediaPlaybackService(
        IAudioPlayerService player,
        IVoicemailService voicemailService,
        ILogger<MediaPlaybackService>? logger = null)
    {
        _player = player;
        _voicemailService = voicemailService;
        _logger = logger;

        _player.PositionChanged += (_, position) =>
            PlaybackProgressChanged?.Invoke(this, new PlaybackProgressEventArgs(
                TimeSpan.FromSeconds(position), TimeSpan.FromSeconds(_player.Duration)));
        _player.PlaybackCompleted += (_, _) =>
        {
            SetState(PlaybackState.Completed);
            PlaybackCompleted?.Invoke(this, EventArgs.Empty);
        };
    }

    /// <summary>The voicemail loaded in the player; null when other audio is loaded or after a stop.</summary>
    public VoicemailItemDto? CurrentVoicemail { get; private set; }

    public bool IsPlaying => _player.IsPlaying;

    /// <summary>
    /// The speed chosen for playback (1.0 = normal). The platform player has no rate control, so
    /// the value is kept for the UI and does not change how fast the audio plays.
    /// </summary>
    public double PlaybackSpeed { get; private set; } = 1.0;

    public event EventHandler<PlaybackStateChangedEventArgs>? PlaybackStateChanged;
    public event EventHandler<PlaybackProgressEventArgs>? PlaybackProgressChanged;
    public event EventHandler? PlaybackCompleted;

    /// <summary>Loads a voicemail of the extension, ready to play.</summary>
    public async Task LoadAsync(Guid extensionId, VoicemailItemDto voicemail)
    {
        var url = await _voicemailService.GetVoicemailAudioUrlAsync(extensionId, voicemail.Id);
        await _player.LoadAudioAsync(url);
        CurrentVoicemail = voicemail;
        _logger?.LogDebug("Loaded voicemail {VoicemailId}", voicemail.Id);
    }

    /// <summary>Loads audio from a URL or a local file, ready to play.</summary>
    public async Task LoadUrlAsync(string url, MediaMetadata metadata)
    {
        CurrentVoicemail = null;
        await _player.LoadAudioAsync(url);
        _logger?.LogDebug("Loaded {Title}", metadata.Title);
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

    /// <summary>Stops and forgets the loaded voicemail, so playing it again reloads it.</summary>
    public Task StopAsync()
    {
        _player.Stop();
        CurrentVoicemail = null;
        SetState(PlaybackState.Stopped);
        return Task.CompletedTask;
    }

    /// <summary>Moves forward, at most to the end.</summary>
    public Task SkipForwardAsync(TimeSpan by)
    {
        _player.Seek(Math.Min(_player.CurrentPosition + by.TotalSeconds, _player.Duration));
        return Task.CompletedTask;
    }

    /// <summary>Moves back, at most to the start.</summary>
    public Task SkipBackwardAsync(TimeSpan by)
    {
        _player.Seek(Math.Max(_player.CurrentPosition - by.TotalSeconds, 0));
        return Task.CompletedTask;
    }

    public Task SetPlaybackSpeedAsync(double speed)
    {
        PlaybackSpeed = speed;
        return Task.CompletedTask;
    }

    /// <summary>Speakerphone (true) or earpiece (false).</summary>
    public void SetSpeakerOutput(bool useSpeaker) => _player.SetSpeakerOutput(useSpeaker);

    private void SetState(PlaybackState state) =>
        PlaybackStateChanged?.Invoke(this, new PlaybackStateChangedEventArgs(state));
}

/// <summary>What is being played: a title and an optional second line.</summary>
public sealed record MediaMetadata(string Title, string? Subtitle = null);

public sealed class PlaybackStateChangedEventArgs(PlaybackState state) : EventArgs
{
    public PlaybackState State { get; } = state;
}

public sealed class PlaybackProgressEventArgs(TimeSpan position, TimeSpan duration) : EventArgs
{
    public TimeSpan Position { get; } = position;
    public TimeSpan Duration { get; } = duration;

    /// <summary>Position as a fraction of the duration, 0 to 1; 0 while the duration is unknown.</summary>
    public double Progress => Duration > TimeSpan.Zero ? Position / Duration : 0;
}
