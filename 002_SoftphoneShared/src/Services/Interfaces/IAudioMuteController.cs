namespace Softphone.Shared.Services.Interfaces;

/// <summary>
/// Abstraction over a call's microphone mute control, so audio code can query and change
/// the mute state without a hard reference to a specific call implementation.
/// </summary>
public interface IAudioMuteController
{
    /// <summary>True when the local microphone is muted from the remote party's perspective.</summary>
    bool IsMuted { get; }

    /// <summary>Mutes or unmutes the local microphone for this call.</summary>
    Task SetMutedAsync(bool muted);
}
