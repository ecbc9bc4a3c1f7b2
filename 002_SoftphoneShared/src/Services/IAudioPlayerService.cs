using System;
using System.Threading.Tasks;

namespace Softphone.Shared.Services
{
    /// <summary>
    /// Cross-platform audio player abstraction for playing WAV recordings.
    /// Implementation varies by platform (Android MediaPlayer, iOS AVAudioSession, etc.)
    /// </summary>
    public interface IAudioPlayerService
    {
        /// <summary>
        /// Load audio from a URL (local file path or HTTP/HTTPS).
        /// </summary>
        Task LoadAudioAsync(string url);

        /// <summary>
        /// Start playback.
        /// </summary>
        void Play();

        /// <summary>
        /// Pause playback.
        /// </summary>
        void Pause();

        /// <summary>
        /// Stop playback and reset position to 0.
        /// </summary>
        void Stop();

        /// <summary>
        /// Seek to a specific position in seconds.
        /// </summary>
        void Seek(double positionSeconds);

        /// <summary>
        /// Current playback position in seconds.
        /// </summary>
        double CurrentPosition { get; }

        /// <summary>
        /// Total duration in seconds.
        /// </summary>
        double Duration { get; }

        /// <summary>
        /// Is audio currently playing?
        /// </summary>
        bool IsPlaying { get; }

        /// <summary>
        /// Fired when playback position changes (for progress updates).
        /// </summary>
        event EventHandler<double>? PositionChanged;

        /// <summary>
        /// Fired when playback completes.
        /// </summary>
        event EventHandler? PlaybackCompleted;

        /// <summary>
        /// Sets whether to output to speakerphone (true) or earpiece (false).
        /// </summary>
        void SetSpeakerOutput(bool useSpeaker);

        /// <summary>
        /// Returns whether speakerphone output is currently active.
        /// </summary>
        bool IsSpeakerOutput { get; }

        /// <summary>
        /// Release resources.
        /// </summary>
        void Dispose();
    }

    /// <summary>
    /// Playback state enumeration.
    /// </summary>
    public enum PlaybackState
    {
        /// <summary>
        /// Stopped is the first member and thus the default state of a new PlaybackState field.
        /// </summary>
        Stopped,
        Playing,
        Paused,
        Completed
    }
}
