/*
 * Checks that AudioPickerViewModel loads an extension's audio library from the stubbed portal,
 * lists only the playable item, and plays it through MediaPlaybackService. A fake platform player
 * records the URL it loads and its playing flag. Finish stands in for the end of playback and lets
 * the test check that the picker clears its playing state.
 */
using Microsoft.Extensions.Logging.Abstractions;
using Softphone.Mobile.Core.ViewModels;
using Softphone.Shared.Models.Api;
using Softphone.Shared.Services;
using Softphone.Shared.Services.Interfaces;
using Softphone.Tests.Shared;

namespace Softphone.Tests.MobileCore;

public sealed class AudioPickerTests : IDisposable
{
    /// <summary>
    /// Each test gets its own host and player, and the host is disposed with the test class.
    /// </summary>
    private readonly SharedHost _host = new();
    private readonly PlatformPlayer _platform = new();

    public void Dispose() => _host.Dispose();

    [Fact]
    public async Task PickerListsThePlayableLibraryAndPlaysAnItem()
    {
        var extension = await _host.SignInAsync();
        // Of the two items, the second has no playUrl and zero duration; the Single assert below
        // expects it to be left out.
        _host.Portal.OnJson(HttpMethod.Get, "/api/v1/voice/audio/library", _ => new
        {
            totalCount = 2,
            items = new object[]
            {
                new { id = Guid.NewGuid(), name = "Main greeting", durationSeconds = 12, playUrl = "http://127.0.0.1:5999/greeting.wav" },
                new { id = Guid.NewGuid(), name = "Not recorded yet", durationSeconds = 0, playUrl = (string?)null },
            }
        });
        // The picker plays library URLs only, so no voicemail service is needed behind the player.
        var picker = new AudioPickerViewModel(NullLogger<AudioPickerViewModel>.Instance, _host.Get<IApiClient>(),
            new MediaPlaybackService(_platform, voicemailService: null!)) { ExtensionId = extension.ToString() };

        picker.RefreshLibraryCommand.Execute(null);
        // The 12-second duration is expected to format as "0:12".
        var item = Assert.Single(await Eventually(() => picker.AudioLibrary.Count > 0 && !picker.IsLoadingLibrary, () => picker.AudioLibrary));
        Assert.Equal(("Main greeting", "0:12"), (item.Name, item.DurationFormatted));

        picker.PlayAudioCommand.Execute(item);
        // The result of true is returned only so that Eventually can be used as a plain wait.
        await Eventually(() => _platform.IsPlaying, () => true);
        Assert.Equal("http://127.0.0.1:5999/greeting.wav", _platform.Loaded);
        Assert.True(item.IsPlaying);
        Assert.Same(item, picker.CurrentlyPlayingAudio);

        // Finish raises PlaybackCompleted, and the asserts that follow run straight after it, so
        // the picker has to clear its state synchronously.
        _platform.Finish();
        Assert.False(item.IsPlaying);
        Assert.Null(picker.CurrentlyPlayingAudio);
    }

    /// <summary>
    /// Polls done up to 100 times, 50 ms apart (about 5 s), then asserts done one last time, which
    /// fails on timeout, and returns result.
    /// </summary>
    private static async Task<T> Eventually<T>(Func<bool> done, Func<T> result)
    {
        for (var i = 0; i < 100 && !done(); i++)
            await Task.Delay(50);
        Assert.True(done());
        return result();
    }

    /// <summary>Stands in for the platform audio player (AVAudioPlayer on the Mac): records what it is asked to play.</summary>
    private sealed class PlatformPlayer : IAudioPlayerService
    {
        public string? Loaded { get; private set; }
        public bool IsPlaying { get; private set; }
        /// <summary>
        /// Position, duration and speaker output are fixed; the duration matches the 12 s library
        /// item.
        /// </summary>
        public double CurrentPosition => 0;
        public double Duration => 12;
        public bool IsSpeakerOutput => true;
        public event EventHandler<double>? PositionChanged;
        public event EventHandler? PlaybackCompleted;

        public Task LoadAudioAsync(string url) { Loaded = url; return Task.CompletedTask; }
        public void Play() => IsPlaying = true;
        public void Pause() => IsPlaying = false;
        public void Stop() => IsPlaying = false;
        public void Seek(double positionSeconds) => PositionChanged?.Invoke(this, positionSeconds);
        public void SetSpeakerOutput(bool useSpeaker) { }
        public void Dispose() { }

        public void Finish()
        {
            IsPlaying = false;
            PlaybackCompleted?.Invoke(this, EventArgs.Empty);
        }
    }
}
