/*
 * Abstracts platform audio. Capture hands byte buffers to a callback at the requested sample rate,
 * and playback takes written byte arrays once it has been started. Routing and device selection
 * are set separately.
 */
namespace Softphone.Shared.Services.Interfaces;

public interface IAudioService
{
    event EventHandler? AudioDevicesChanged;

    Task StartCaptureAsync(int sampleRate, Action<byte[]> onAudioData);
    Task StopCaptureAsync();
    Task StartPlaybackAsync(int sampleRate);
    Task WritePlaybackDataAsync(byte[] audioData);
    Task StopPlaybackAsync();
    Task SetAudioRouteAsync(AudioRoute route);

    bool SupportsDeviceSelection { get; }

    List<AudioDevice> GetAvailableDevices();
    Task SetInputDeviceAsync(string deviceId);
    Task SetOutputDeviceAsync(string deviceId);
}
