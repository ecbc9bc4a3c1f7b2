/*
 * Captures microphone audio and plays received audio on Windows through NAudio wave-in and
 * wave-out devices, always as 16-bit mono PCM at a sample rate the caller chooses. Capture hands
 * each recorded buffer, as a new byte array, to the callback given to StartCaptureAsync. Playback
 * queues incoming byte arrays in a buffered provider that the output device drains. Devices are
 * chosen by "in_"/"out_" IDs built by GetAvailableDevices and parsed back into wave device
 * numbers, and changing a device while its stream runs stops and restarts that stream. A Core
 * Audio notification client turns endpoint changes into .NET events, which the service merges into
 * one AudioDevicesChanged event.
 */
using Microsoft.Extensions.Logging;
using NAudio.CoreAudioApi;
using NAudio.CoreAudioApi.Interfaces;
using NAudio.Wave;
using Softphone.Shared.Services.Interfaces;

namespace Softphone.Desktop.Platforms.Windows.Services;

public class WindowsAudioService : IAudioService, IDisposable
{
    private readonly ILogger<WindowsAudioService>? _logger;
    private WaveInEvent? _waveIn;
    private WaveOutEvent? _waveOut;
    private BufferedWaveProvider? _waveProvider;
    private Action<byte[]>? _onAudioData;
    private bool _isCapturing;
    private bool _isPlaying;
    /// <summary>
    /// StartCaptureAsync and StartPlaybackAsync both overwrite this, so it holds the rate of
    /// whichever stream started last. The device setters reuse it when they restart a stream.
    /// </summary>
    private int _sampleRate = 8000; // PCMU/PCMA standard sample rate
    /// <summary>
    /// Counts buffers queued by WritePlaybackDataAsync. StartPlaybackAsync resets it and
    /// StopPlaybackAsync logs it.
    /// </summary>
    private int _audioPacketsReceived = 0;
    /// <summary>
    /// Counts captured buffers passed to the callback. StartCaptureAsync resets it,
    /// StopCaptureAsync logs it, and OnDataAvailable uses a value of 1 to log the first packet.
    /// </summary>
    private int _audioPacketsSent = 0;

    // Audio format constants
    private const int CHANNELS = 1;       // Mono for phone calls
    /// <summary>
    /// Two bytes per sample in mono, so one second at 8000 Hz is 16000 bytes.
    /// </summary>
    private const int BITS_PER_SAMPLE = 16;

    // Device selection
    private int _selectedInputDeviceNumber = 0;
    /// <summary>
    /// The input number starts at 0, the first wave-in device. The output starts at -1, which
    /// NAudio treats as the default output device, and GetAvailableDevices never lists that value.
    /// </summary>
    private int _selectedOutputDeviceNumber = -1; // -1 = default device

    // Device change monitoring
    private MMDeviceEnumerator? _deviceEnumerator;
    /// <summary>
    /// Kept in a field so Dispose can unregister the same instance that was registered.
    /// </summary>
    private AudioDeviceNotificationClient? _notificationClient;
    public event EventHandler? AudioDevicesChanged;
    public bool SupportsDeviceSelection => true;

    /// <summary>
    /// If registration fails, the error is logged and swallowed, so the service still captures and
    /// plays but never raises AudioDevicesChanged.
    /// </summary>
    public WindowsAudioService(ILogger<WindowsAudioService>? logger = null)
    {
        _logger = logger;

        // Register for device change notifications
        try
        {
            _deviceEnumerator = new MMDeviceEnumerator();
            _notificationClient = new AudioDeviceNotificationClient(_logger);
            _notificationClient.DeviceStateChanged += OnDeviceStateChanged;
            _notificationClient.DeviceAdded += OnDeviceAdded;
            _notificationClient.DeviceRemoved += OnDeviceRemoved;
            _notificationClient.DefaultDeviceChanged += OnDefaultDeviceChanged;

            _deviceEnumerator.RegisterEndpointNotificationCallback(_notificationClient);
        }
        catch (Exception ex)
        {
            _logger?.LogError(ex, "Failed to register device change notifications");
        }
    }

    /// <summary>
    /// This handler and the three below log the details and raise AudioDevicesChanged with empty
    /// args on the thread that delivered the notification. Subscribers have to call
    /// GetAvailableDevices again to see what changed.
    /// </summary>
    private void OnDeviceStateChanged(object? sender, DeviceStateChangedEventArgs e)
    {
        _logger?.LogInformation("Audio device state changed: {DeviceId} -> {State}", e.DeviceId, e.DeviceState);
        AudioDevicesChanged?.Invoke(this, EventArgs.Empty);
    }

    private void OnDeviceAdded(object? sender, DeviceNotificationEventArgs e)
    {
        _logger?.LogInformation("Audio device added: {DeviceId}", e.DeviceId);
        AudioDevicesChanged?.Invoke(this, EventArgs.Empty);
    }

    private void OnDeviceRemoved(object? sender, DeviceNotificationEventArgs e)
    {
        _logger?.LogInformation("Audio device removed: {DeviceId}", e.DeviceId);
        AudioDevicesChanged?.Invoke(this, EventArgs.Empty);
    }

    private void OnDefaultDeviceChanged(object? sender, DefaultDeviceChangedEventArgs e)
    {
        _logger?.LogInformation("Default audio device changed: {Flow} {Role} -> {DeviceId}", e.DataFlow, e.Role, e.DeviceId);
        AudioDevicesChanged?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>
    /// Runs synchronously, and the final await only satisfies the async signature. The sample rate
    /// and callback are stored before the device check, so they stay set even when the method
    /// throws.
    /// </summary>
    public async Task StartCaptureAsync(int sampleRate, Action<byte[]> onAudioData)
    {
        try
        {
            _sampleRate = sampleRate;
            _onAudioData = onAudioData;
            _audioPacketsSent = 0; // Reset counter for new call

            // Check if audio input devices are available
            if (WaveInEvent.DeviceCount == 0)
            {
                _logger?.LogError("No audio input devices found, cannot start capture");
                throw new InvalidOperationException("No audio input devices available");
            }

            // 16-bit mono PCM at the requested rate. At 8000 Hz, each 20 ms buffer holds 160
            // samples, which is 320 bytes.
            var waveFormat = new WaveFormat(sampleRate, BITS_PER_SAMPLE, CHANNELS);
            // Read only to put the device product name in the start log.
            var deviceInfo = WaveInEvent.GetCapabilities(_selectedInputDeviceNumber);

            _waveIn = new WaveInEvent
            {
                DeviceNumber = _selectedInputDeviceNumber, // Use selected device
                WaveFormat = waveFormat,
                BufferMilliseconds = 20, // 20ms audio packets (50 packets/sec)
                NumberOfBuffers = 3
            };

            // OnDataAvailable runs for each filled buffer and forwards it only while _isCapturing
            // is true.
            _waveIn.DataAvailable += OnDataAvailable;
            // Only logs a failure. It does not clear _isCapturing, so the flag can stay true after
            // the device stops on an error.
            _waveIn.RecordingStopped += (sender, e) =>
            {
                if (e.Exception != null)
                {
                    _logger?.LogError(e.Exception, "Audio recording stopped unexpectedly");
                }
            };

            _waveIn.StartRecording();
            // Set after StartRecording, so a buffer that arrives between the two lines is dropped
            // by the _isCapturing check.
            _isCapturing = true;

            _logger?.LogInformation("Audio capture started on device {DeviceNumber} ({DeviceName}) at {SampleRate}Hz",
                _selectedInputDeviceNumber, deviceInfo.ProductName, sampleRate);

            await Task.CompletedTask;
        }
        catch (Exception ex)
        {
            _logger?.LogError(ex, "Failed to start audio capture");
            throw;
        }
    }

    public async Task StopCaptureAsync()
    {
        try
        {
            // Calling this when capture is not running does nothing, so repeated calls are
            // harmless.
            if (_isCapturing)
            {
                // Cleared first, so a DataAvailable call already in progress stops forwarding.
                _isCapturing = false;

                if (_waveIn != null)
                {
                    // Unsubscribed before StopRecording, so no buffer handed over during the stop
                    // reaches the callback.
                    _waveIn.DataAvailable -= OnDataAvailable;
                    _waveIn.StopRecording();
                    _waveIn.Dispose();
                    _waveIn = null;
                }

                _logger?.LogInformation("Audio capture stopped after {Count} packets", _audioPacketsSent);
            }

            await Task.CompletedTask;
        }
        catch (Exception ex)
        {
            _logger?.LogError(ex, "Error stopping audio capture");
            throw;
        }
    }

    /// <summary>
    /// Bytes written later are read as 16-bit mono at this rate, so the caller must decode to that
    /// format before writing.
    /// </summary>
    public async Task StartPlaybackAsync(int sampleRate)
    {
        try
        {
            _sampleRate = sampleRate;
            _audioPacketsReceived = 0; // Reset counter for new call

            // Check if audio output devices are available
            if (WaveOut.DeviceCount == 0)
            {
                _logger?.LogError("No audio output devices found, cannot start playback");
                throw new InvalidOperationException("No audio output devices available");
            }

            var waveFormat = new WaveFormat(sampleRate, BITS_PER_SAMPLE, CHANNELS);
            // Two seconds at 8000 Hz is 32000 bytes. When the buffer is full, AddSamples drops the
            // extra bytes instead of throwing.
            _waveProvider = new BufferedWaveProvider(waveFormat)
            {
                BufferDuration = TimeSpan.FromSeconds(2), // 2 second buffer for network jitter and decoded audio
                DiscardOnBufferOverflow = true
            };

            // NAudio splits the latency across the buffers, rounding up: (100 + 2) / 3 = 34 ms
            // each, which is 544 bytes at 8000 Hz.
            _waveOut = new WaveOutEvent
            {
                DeviceNumber = _selectedOutputDeviceNumber, // Use selected device (-1 = default)
                DesiredLatency = 100, // 100ms latency for smooth playback
                NumberOfBuffers = 3
            };

            _waveOut.PlaybackStopped += (sender, e) =>
            {
                if (e.Exception != null)
                {
                    _logger?.LogError(e.Exception, "Audio playback stopped unexpectedly");
                }
            };

            // Init must come before Play. Until data is written, the empty buffered provider plays
            // silence.
            _waveOut.Init(_waveProvider);
            _waveOut.Play();

            // Give a small delay to ensure playback is fully initialized
            await Task.Delay(50);

            // Set only after the 50 ms delay. WritePlaybackDataAsync polls this flag, so writes
            // that arrive during startup wait instead of failing at once.
            _isPlaying = true;

            _logger?.LogInformation("Audio playback started on device {DeviceNumber} at {SampleRate}Hz",
                _selectedOutputDeviceNumber, sampleRate);

            await Task.CompletedTask;
        }
        catch (Exception ex)
        {
            _logger?.LogError(ex, "Failed to start audio playback");
            throw;
        }
    }

    /// <summary>
    /// Unlike the other public methods, this one logs exceptions and does not rethrow them, so a
    /// failed write only loses that packet.
    /// </summary>
    public async Task WritePlaybackDataAsync(byte[] audioData)
    {
        try
        {
            if (audioData == null || audioData.Length == 0)
                return;

            // Wait briefly if playback is starting up
            int retries = 0;
            // Polls every 10 ms, at most 20 times (about 200 ms), waiting for playback to be
            // ready.
            while (!_isPlaying || _waveProvider == null)
            {
                if (retries >= 20) // Max 200ms wait
                    break;
                await Task.Delay(10);
                retries++;
            }

            // Takes a local copy so that if StopPlaybackAsync sets the field to null, it cannot
            // happen between the null check and AddSamples.
            var waveProvider = _waveProvider;
            if (waveProvider != null && _isPlaying)
            {
                waveProvider.AddSamples(audioData, 0, audioData.Length);
                _audioPacketsReceived++;
            }
            else if (retries >= 20)
            {
                // Reached only after the full wait. A packet dropped because _isPlaying went false
                // with a provider still present is dropped without a log.
                _logger?.LogWarning("Cannot write playback data - playback not ready after {Ms}ms wait", retries * 10);
            }
        }
        catch (Exception ex)
        {
            _logger?.LogError(ex, "Error writing playback data");
        }
    }

    /// <summary>
    /// Does nothing if playback is not running. The flag is cleared before the device is torn down,
    /// so new writes stop queuing.
    /// </summary>
    public async Task StopPlaybackAsync()
    {
        try
        {
            if (_isPlaying)
            {
                _isPlaying = false;

                if (_waveOut != null)
                {
                    _waveOut.Stop();
                    _waveOut.Dispose();
                    _waveOut = null;
                }

                // Discards any audio still queued, and the next StartPlaybackAsync builds a new
                // provider.
                _waveProvider = null;

                _logger?.LogInformation("Audio playback stopped after {Count} packets", _audioPacketsReceived);
            }

            await Task.CompletedTask;
        }
        catch (Exception ex)
        {
            _logger?.LogError(ex, "Error stopping audio playback");
            throw;
        }
    }

    /// <summary>
    /// Only logs the route. The output device can be changed only through SetOutputDeviceAsync.
    /// </summary>
    public async Task SetAudioRouteAsync(AudioRoute route)
    {
        try
        {
            _logger?.LogDebug("Audio route set to {Route} (Windows uses default device)", route);
            await Task.CompletedTask;
        }
        catch (Exception ex)
        {
            _logger?.LogError(ex, "Error setting audio route");
            throw;
        }
    }

    /// <summary>
    /// IDs are list positions, not stable endpoint IDs, so a list should be fetched again after
    /// AudioDevicesChanged. If an enumeration call throws, the method returns the devices it had
    /// collected up to that point.
    /// </summary>
    public List<AudioDevice> GetAvailableDevices()
    {
        var devices = new List<AudioDevice>();

        try
        {
            // Get input devices (microphones)
            int inputDeviceCount = WaveInEvent.DeviceCount;
            for (int i = 0; i < inputDeviceCount; i++)
            {
                var capabilities = WaveInEvent.GetCapabilities(i);
                // "in_" plus the wave-in index, for example "in_1". SetInputDeviceAsync parses
                // this format back into a number.
                devices.Add(new AudioDevice
                {
                    Id = $"in_{i}", // Prefix with "in_" for input devices
                    Name = capabilities.ProductName ?? "",
                    Route = AudioRoute.Speaker, // Always desktop speaker, odd things occur when forcing DeviceType
                    Direction = AudioDeviceDirection.Input
                });
            }

            // Get output devices (speakers)
            int outputDeviceCount = WaveOut.DeviceCount;
            for (int i = 0; i < outputDeviceCount; i++)
            {
                var capabilities = WaveOut.GetCapabilities(i);
                // "out_" plus the wave-out index, the format SetOutputDeviceAsync parses.
                devices.Add(new AudioDevice
                {
                    Id = $"out_{i}",
                    Name = capabilities.ProductName ?? "",
                    Route = AudioRoute.Speaker, // Always desktop speaker, odd things occur when forcing DeviceType
                    Direction = AudioDeviceDirection.Output
                });
            }
        }
        catch (Exception ex)
        {
            _logger?.LogError(ex, "Error getting available audio devices");
        }

        return devices;
    }

    /// <summary>
    /// For example, "in_2" gives Substring(3) = "2", which selects device 2. Any other format is
    /// only logged as a warning, and the current device stays in use.
    /// </summary>
    public async Task SetInputDeviceAsync(string deviceId)
    {
        try
        {
            // Parse device ID in format "in_{deviceNumber}"
            if (deviceId.StartsWith("in_") && int.TryParse(deviceId.Substring(3), out int deviceNumber))
            {
                _selectedInputDeviceNumber = deviceNumber;
                _logger?.LogInformation("Audio input device set to {DeviceId}", deviceId);

                // If currently capturing, restart capture with new device
                if (_isCapturing)
                {
                    // Saves the callback and sample rate so the restarted capture keeps feeding
                    // the same consumer. If the restart throws, the exception reaches the caller
                    // and capture stays stopped.
                    var currentOnAudioData = _onAudioData;
                    var currentSampleRate = _sampleRate;

                    await StopCaptureAsync();
                    await StartCaptureAsync(currentSampleRate, currentOnAudioData!);
                }
            }
            else
            {
                _logger?.LogWarning("Invalid input device ID: {DeviceId}", deviceId);
            }
        }
        catch (Exception ex)
        {
            _logger?.LogError(ex, "Error setting input device to {DeviceId}", deviceId);
            throw;
        }
    }

    /// <summary>
    /// For example, "out_1" gives Substring(4) = "1". A malformed ID only logs a warning.
    /// </summary>
    public async Task SetOutputDeviceAsync(string deviceId)
    {
        try
        {
            // Parse device ID in format "out_{deviceNumber}"
            if (deviceId.StartsWith("out_") && int.TryParse(deviceId.Substring(4), out int deviceNumber))
            {
                _selectedOutputDeviceNumber = deviceNumber;
                _logger?.LogInformation("Audio output device set to {DeviceId}", deviceId);

                // If currently playing, restart playback with new device
                if (_isPlaying)
                {
                    var currentSampleRate = _sampleRate;

                    await StopPlaybackAsync();
                    // The restart builds a new provider, so any audio still queued for the old
                    // device is lost.
                    await StartPlaybackAsync(currentSampleRate);
                }
            }
            else
            {
                _logger?.LogWarning("Invalid output device ID: {DeviceId}", deviceId);
            }
        }
        catch (Exception ex)
        {
            _logger?.LogError(ex, "Error setting output device to {DeviceId}", deviceId);
            throw;
        }
    }

    /// <summary>
    /// Called by NAudio each time a capture buffer fills. Exceptions, including any thrown by the
    /// callback, are logged here and not passed on to the recorder.
    /// </summary>
    private void OnDataAvailable(object? sender, WaveInEventArgs e)
    {
        try
        {
            if (_isCapturing && e.BytesRecorded > 0)
            {
                _audioPacketsSent++;

                // Log first packet to confirm audio is flowing
                if (_audioPacketsSent == 1)
                {
                    _logger?.LogInformation("First audio packet captured from microphone ({Bytes} bytes)", e.BytesRecorded);
                }

                // Create a copy of the audio data
                var audioData = new byte[e.BytesRecorded];
                // Copies only BytesRecorded bytes into an array of exactly that size, so the
                // callback owns data that NAudio's reusable buffer cannot overwrite later.
                Array.Copy(e.Buffer, audioData, e.BytesRecorded);

                // Send audio data to callback
                _onAudioData?.Invoke(audioData);
            }
        }
        catch (Exception ex)
        {
            _logger?.LogError(ex, "Error in audio data available handler");
        }
    }

    /// <summary>
    /// Unregisters before disposing the enumerator. The devices are disposed directly, not through
    /// the stop methods, so the packet counts are not logged and the state flags are not cleared.
    /// </summary>
    public void Dispose()
    {
        try
        {
            // Unregister device notifications
            if (_deviceEnumerator != null && _notificationClient != null)
            {
                _deviceEnumerator.UnregisterEndpointNotificationCallback(_notificationClient);
            }

            _notificationClient?.Dispose();
            _deviceEnumerator?.Dispose();

            _waveIn?.Dispose();
            _waveOut?.Dispose();
        }
        catch (Exception ex)
        {
            _logger?.LogError(ex, "Error disposing WindowsAudioService");
        }
    }
}

// Custom notification client for audio device changes
internal class AudioDeviceNotificationClient : IMMNotificationClient, IDisposable
{
    private readonly ILogger? _logger;

    public event EventHandler<DeviceStateChangedEventArgs>? DeviceStateChanged;
    public event EventHandler<DeviceNotificationEventArgs>? DeviceAdded;
    public event EventHandler<DeviceNotificationEventArgs>? DeviceRemoved;
    public event EventHandler<DefaultDeviceChangedEventArgs>? DefaultDeviceChanged;

    public AudioDeviceNotificationClient(ILogger? logger)
    {
        _logger = logger;
    }

    /// <summary>
    /// This callback and the next three are Core Audio notifications, each passed on as the
    /// matching event with its arguments wrapped.
    /// </summary>
    public void OnDeviceStateChanged(string deviceId, DeviceState newState)
    {
        DeviceStateChanged?.Invoke(this, new DeviceStateChangedEventArgs(deviceId, newState));
    }

    public void OnDeviceAdded(string pwstrDeviceId)
    {
        DeviceAdded?.Invoke(this, new DeviceNotificationEventArgs(pwstrDeviceId));
    }

    public void OnDeviceRemoved(string deviceId)
    {
        DeviceRemoved?.Invoke(this, new DeviceNotificationEventArgs(deviceId));
    }

    public void OnDefaultDeviceChanged(DataFlow flow, Role role, string defaultDeviceId)
    {
        DefaultDeviceChanged?.Invoke(this, new DefaultDeviceChangedEventArgs(flow, role, defaultDeviceId));
    }

    /// <summary>
    /// Property changes raise no event, so they never reach AudioDevicesChanged.
    /// </summary>
    public void OnPropertyValueChanged(string pwstrDeviceId, PropertyKey key)
    {
        // Not needed for our use case
    }

    /// <summary>
    /// Clears every handler, so any notification that arrives later reaches no subscriber.
    /// </summary>
    public void Dispose()
    {
        DeviceStateChanged = null;
        DeviceAdded = null;
        DeviceRemoved = null;
        DefaultDeviceChanged = null;
    }
}

/// <summary>
/// Holds the endpoint ID and its new state for DeviceStateChanged.
/// </summary>
internal class DeviceStateChangedEventArgs : EventArgs
{
    public string DeviceId { get; }
    public DeviceState DeviceState { get; }

    public DeviceStateChangedEventArgs(string deviceId, DeviceState deviceState)
    {
        DeviceId = deviceId;
        DeviceState = deviceState;
    }
}

internal class DeviceNotificationEventArgs : EventArgs
{
    public string DeviceId { get; }

    public DeviceNotificationEventArgs(string deviceId)
    {
        DeviceId = deviceId;
    }
}

/// <summary>
/// Holds the data flow, role and new default endpoint ID from a default-device change.
/// </summary>
internal class DefaultDeviceChangedEventArgs : EventArgs
{
    public DataFlow DataFlow { get; }
    public Role Role { get; }
    public string DeviceId { get; }

    public DefaultDeviceChangedEventArgs(DataFlow dataFlow, Role role, string deviceId)
    {
        DataFlow = dataFlow;
        Role = role;
        DeviceId = deviceId;
    }
}
