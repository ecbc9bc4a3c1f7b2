using AVFoundation;
using Foundation;
using System.Collections.Concurrent;
using System.Runtime.InteropServices;
using AudioToolbox;
using Microsoft.Extensions.Logging;
using Softphone.Shared.Services.Interfaces;

namespace Softphone.Desktop.Platforms.MacCatalyst.Services;

/// <summary>
/// Mac Catalyst implementation of IAudioService using AVFoundation
/// </summary>
public class MacAudioService : IAudioService, IDisposable
{
    private readonly ILogger<MacAudioService>? _logger;
    
    private AVAudioSession? _audioSession;
    private AVAudioEngine? _audioEngine;
    private AVAudioPlayerNode? _playerNode;
    
    // Capture state
    private Action<byte[]>? _onAudioData;
    private bool _isCapturing;
    private bool _isPlaying;
    /// <summary>
    /// Default until a start call stores the caller's rate; capture and playback share this one
    /// field, so the last of StartCaptureAsync or StartPlaybackAsync to run sets the codec rate
    /// both paths use.
    /// </summary>
    private int _sampleRate = 8000;
    private int _capturePacketCount; // Track captured packets for debugging
    
    // Playback queue (Int16 PCM from codec)
    private readonly ConcurrentQueue<byte[]> _playbackQueue = new();
    private readonly object _playbackLock = new();
    
    // Playback format constants
    private const int CHANNELS = 1; // Mono
    private const int BITS_PER_SAMPLE = 16; // 16-bit PCM from codec (converted to Float32 for playback)
    
    // Playback diagnostics - track packet counts
    private int _playbackPacketsReceived;
    private int _playbackPacketsPlayed;
    /// <summary>
    /// Also decides which path ConvertBytesToAudioBuffer takes: equal to _sampleRate means the
    /// direct Int16 to Float32 copy, otherwise the resampling converter.
    /// </summary>
    private int _playbackSampleRate = 48000; // Hardware native rate (48kHz on most Macs) — overridden by actual output format at runtime
    
    // Lock for audio engine state changes (prevents race conditions during stop)
    private readonly object _audioEngineLock = new object();
    
    // Flag to indicate we're in the process of stopping (to prevent operations during stop)
    private bool _isStopping = false;
    
    // Device monitoring
    public event EventHandler? AudioDevicesChanged;
    
    // Desktop doesn't support audio device selection
    public bool SupportsDeviceSelection => false;
    
    // Audio route notification observer
    private NSObject? _routeChangeObserver;
    
    // Buffer scheduling - must schedule next buffer in completion handler
    private int _buffersInFlight = 0;
    /// <summary>
    /// Playback does not begin until this many packets are queued, and the refill loop tops up to
    /// this count. With 20 ms packets, 6 packets give about 120 ms of cushion.
    /// </summary>
    private const int MIN_BUFFERS_IN_FLIGHT = 6; // Keep minimum 6 buffers (~120ms) in flight for jitter tolerance
    
    // Persistent audio converter — created once, reused for all packets.
    // Prevents pops caused by converter state recreation between packets.
    private AVAudioFormat? _playbackSourceFormat;
    private AVAudioFormat? _playbackDestFormat;
    /// <summary>
    /// These three are cleared together whenever the output format is rewired, so the next packet
    /// rebuilds the converter with the current rate.
    /// </summary>
    private AVAudioConverter? _playbackConverter;

    /// <summary>
    /// The route observer is registered here and removed only in Dispose, so each instance must be
    /// disposed to stop receiving route notifications.
    /// </summary>
    public MacAudioService(ILogger<MacAudioService>? logger = null)
    {
        _logger = logger;
        // Monitor audio route changes (device plug/unplug)
        _routeChangeObserver = NSNotificationCenter.DefaultCenter.AddObserver(
            AVAudioSession.RouteChangeNotification,
            OnAudioRouteChanged);
    }

    /// <inheritdoc />
    public async Task StartCaptureAsync(int sampleRate, Action<byte[]> onAudioData)
    {
        try
        {
            // A second start while capturing returns without replacing the callback or the rate,
            // so the first caller's settings stay in force.
            if (_isCapturing && _audioEngine != null)
            {
                _logger?.LogWarning("Audio capture already started - ignoring duplicate start request");
                return;
            }

            _sampleRate = sampleRate; // Store for use in tap callback
            _onAudioData = onAudioData;
            _capturePacketCount = 0; // Reset packet counter

            // When playback has already created the audio engine, add capture to that engine
            // instead of creating a new one. Creating a second AVAudioEngine conflicts with
            // the running playback engine and causes recording/playback deadlock.
            if (_audioEngine != null)
            {
                // The audio session is left as playback configured it; this branch does not set
                // category, mode or activation again.
                _logger?.LogInformation("Audio engine already exists from playback — adding capture without recreating");
                
                // Stop engine briefly (required to enable voice processing and install tap)
                bool wasRunning = _audioEngine.Running;
                // The engine must be stopped to change voice processing and taps; it is restarted
                // below only if it was running before.
                if (wasRunning)
                    _audioEngine.Stop();

                var captureInputNode = _audioEngine.InputNode;
                var captureOutputNode = _audioEngine.OutputNode;

                // MUST enable Voice Processing before installing capture tap.
                // Order of operations: EnableVP → RewirePlayer → Install Tap → Prepare → Start.
                // Installing a tap BEFORE VP is enabled causes pops/clicks (engine reconfiguration
                // after tap installation reconnects output nodes with incorrect formats).
                NSError? vpError = null;
                // A failure here is logged but not thrown, so capture continues without echo
                // cancellation.
                bool vpOk = captureInputNode.SetVoiceProcessingEnabled(true, out vpError);
                if (vpError != null || !vpOk)
                    _logger?.LogWarning("Failed to enable voice processing (AEC): {Error}", 
                        vpError?.LocalizedDescription ?? "Unknown error");

                // Re-wire player node through voice processing — echo cancellation hardware reference
                // requires the output node to connect through VP processing.
                // IMPORTANT: Use the output node's CURRENT output format (GetBusInputFormat), NOT the
                // player node's saved format. After VP is enabled the output may use a different rate.
                if (_playerNode != null)
                {
                    try
                    {
                        // Read after voice processing is enabled because the output node's format
                        // may change at that point; the saved playback format could mismatch.
                        var vpOutputFormat = captureOutputNode.GetBusInputFormat(0);
                        _logger?.LogInformation(
                            "Re-wiring player node after VP enable — output format: {Rate}Hz, {Channels}ch, {Format}",
                            vpOutputFormat.SampleRate, vpOutputFormat.ChannelCount, vpOutputFormat.CommonFormat);
                        _audioEngine.DisconnectNodeOutput(_playerNode);
                        _audioEngine.Connect(_playerNode, captureOutputNode,
                            new AVAudioFormat(AVAudioCommonFormat.PCMFloat32, vpOutputFormat.SampleRate, CHANNELS, false));
                        // Updating the playback rate can switch ConvertBytesToAudioBuffer between
                        // the direct and the resampling path on the next packet.
                        _playbackSampleRate = (int)vpOutputFormat.SampleRate;
                        // Invalidate cached converter — output rate may have changed
                        _playbackDestFormat = null;
                        _playbackSourceFormat = null;
                        _playbackConverter?.Dispose();
                        _playbackConverter = null;
                    }
                    catch (Exception ex)
                    {
                        _logger?.LogError(ex, "Failed to re-wire player node after VP enable — playback may be silent");
                    }
                }
                
                var captureRecordingFormat = captureInputNode.GetBusOutputFormat(0);
                // A leftover tap from an earlier start is removed first, because installing a
                // second tap on the same bus throws.
                try { captureInputNode.RemoveTapOnBus(0); } catch { /* No tap installed */ }
                // The tap uses the input node's native format; conversion to the call rate happens
                // inside the tap through ConvertAudioBufferToBytes.
                captureInputNode.InstallTapOnBus(0, 8192, captureRecordingFormat, BuildInputTap(sampleRate));

                // If the engine was not running, it is left stopped and capture stays idle until
                // something starts the engine.
                if (wasRunning)
                {
                    _audioEngine.Prepare();
                    NSError? restartError = null;
                    bool captureRestarted = _audioEngine.StartAndReturnError(out restartError);
                    if (restartError != null || !captureRestarted)
                    {
                        _logger?.LogError("Failed to restart audio engine after adding capture: {Error}",
                            restartError?.LocalizedDescription ?? "Unknown error");
                        throw new InvalidOperationException("Failed to restart audio engine: " + (restartError?.LocalizedDescription ?? "Unknown error"));
                    }
                }

                _isCapturing = true;
                _logger?.LogInformation("Audio capture started at {SampleRate}Hz (engine reused)", sampleRate);
                await Task.CompletedTask;
                return;
            }
            
            // Create a dedicated capture engine (only when no playback engine exists)
            // Get audio session
            _audioSession = AVAudioSession.SharedInstance();
            
            // Set category for voice chat, allowing Bluetooth and defaulting to the speaker
            NSError? error = null;
            // PlayAndRecord is needed so the same session can capture and play; DefaultToSpeaker
            // routes output to the speaker rather than the receiver.
            _audioSession.SetCategory(AVAudioSessionCategory.PlayAndRecord, AVAudioSessionCategoryOptions.AllowBluetooth | AVAudioSessionCategoryOptions.DefaultToSpeaker, out error);
            if (error != null)
            {
                _logger?.LogError("Failed to set audio session category: {Error}", error.LocalizedDescription);
                throw new InvalidOperationException("Failed to set audio session category: " + error.LocalizedDescription);
            }

            // Set voice chat mode
            _audioSession.SetMode(AVAudioSession.ModeVoiceChat, out error);
            if (error != null)
            {
                _logger?.LogError("Failed to set audio session mode: {Error}", error.LocalizedDescription);
                throw new InvalidOperationException("Failed to set audio session mode: " + error.LocalizedDescription);
            }
            
            // Activate audio session
            _audioSession.SetActive(true, out error);
            if (error != null)
            {
                _logger?.LogError("Failed to activate audio session: {Error}", error.LocalizedDescription);
                throw new InvalidOperationException("Failed to activate audio session: " + error.LocalizedDescription);
            }
            
            // Get actual sample rate from hardware (may differ from requested)
            _ = _audioSession.SampleRate;
            
            // Create audio engine
            _audioEngine = new AVAudioEngine();
            
            // Get input node (microphone) - for Mac VoIP this is typically the default mic
            var inputNode = _audioEngine.InputNode;
            
            // VOICE PROCESSING: Enable hardware AEC via the system's voice processing.
            NSError? vpError2 = null;
            // Voice processing is enabled before the tap is installed, for the same ordering
            // reason as in the reuse branch.
            bool vpOk2 = inputNode.SetVoiceProcessingEnabled(true, out vpError2);
            if (vpError2 != null || !vpOk2)
                _logger?.LogWarning("Failed to enable voice processing (AEC): {Error}", 
                    vpError2?.LocalizedDescription ?? "Unknown error");
            
            // Get hardware-negotiated output format — sample rate may differ from requested
            var recordingFormat = inputNode.GetBusOutputFormat(0);
            // The bus format is the hardware-negotiated one, so the tap receives audio at the
            // device rate, not at sampleRate.
            inputNode.InstallTapOnBus(0, 8192, recordingFormat, BuildInputTap(sampleRate));
            
            // Prepare and start engine
            _audioEngine.Prepare();
            NSError? startError = null;
            bool started = _audioEngine.StartAndReturnError(out startError);
            // Either an error object or a false return counts as failure, because the binding can
            // report failure either way.
            if (startError != null || !started)
            {
                _logger?.LogError("Failed to start audio engine: {Error}", startError?.LocalizedDescription ?? "Unknown error");
                throw new InvalidOperationException("Failed to start audio engine: " + (startError?.LocalizedDescription ?? "Unknown error"));
            }
            
            _isCapturing = true;
            _logger?.LogInformation("Audio capture started at {SampleRate}Hz", sampleRate);
            
            await Task.CompletedTask;
        }
        catch (Exception ex)
        {
            _logger?.LogError(ex, "Failed to start audio capture");
            throw;
        }
    }

    /// <summary>
    /// The rate is captured when the tap is built, so a later change to _sampleRate does not affect
    /// taps built here.
    /// </summary>
    private AVAudioNodeTapBlock BuildInputTap(int sampleRate)
    {
        return (buffer, time) =>
        {
            try
            {
                // Counted before the guard so the count includes callbacks that deliver nothing;
                // the first-chunk log below keys off this count.
                _capturePacketCount++; // Count every tap invocation
                
                // _isCapturing is checked on every callback so audio arriving after stop begins is
                // dropped rather than delivered.
                if (!_isCapturing || buffer == null || _onAudioData == null)
                    return;

                // Convert AVAudioPcmBuffer to byte array
                byte[]? audioData = ConvertAudioBufferToBytes(buffer, sampleRate);
                
                if (audioData != null && audioData.Length > 0)
                {
                    _onAudioData(audioData);
                    
                    // Log first capture only
                    if (_capturePacketCount == 1)
                        _logger?.LogInformation("First audio chunk captured from microphone ({Size} bytes)", audioData.Length);
                }
            }
            catch (Exception ex)
            {
                // Exceptions are swallowed so one bad buffer does not propagate out of the audio
                // callback.
                _logger?.LogError(ex, "Exception in audio capture tap (packet #{Count})", _capturePacketCount);
            }
        };
    }

    /// <inheritdoc />
    public async Task StopCaptureAsync()
    {
        try
        {
            // Set stopping flag to prevent concurrent operations
            lock (_audioEngineLock)
            {
                // StartPlaybackAsync checks this flag under the same lock and aborts setup while a
                // stop is in progress.
                _isStopping = true;
                
                if (_audioEngine != null && _isCapturing)
                {
                    // Stopping capture tears down the whole shared engine only when no playback
                    // is using it; otherwise just the capture tap is removed.
                    _audioEngine.InputNode.RemoveTapOnBus(0);
                    if (!_isPlaying)
                    {
                        _audioEngine.Stop();
                        _audioEngine.Dispose();
                        _audioEngine = null;
                    }
                    _isCapturing = false;
                    _logger?.LogInformation("Audio capture stopped after {Count} chunks", _capturePacketCount);
                }

                // Deactivate session only if no playback is active
                if (!_isPlaying && _audioSession != null)
                {
                    NSError? error = null;
                    _audioSession.SetActive(false, out error);
                    if (error != null)
                        _logger?.LogWarning("Failed to deactivate audio session: {Error}", error.LocalizedDescription);
                }
                
                _isStopping = false;
            }
            
            await Task.CompletedTask;
        }
        catch (Exception ex)
        {
            _logger?.LogError(ex, "Error stopping audio capture");
            
            // The flag is reset on failure too; otherwise every later playback start would abort.
            lock (_audioEngineLock)
            {
                _isStopping = false;
            }
            
            throw;
        }
    }

    /// <inheritdoc />
    public async Task StartPlaybackAsync(int sampleRate)
    {
        try
        {
            // A duplicate start returns early without touching the queue or counters.
            if (_isPlaying && _playerNode != null)
            {
                _logger?.LogWarning("Playback already started - ignoring duplicate start request");
                return;
            }

            _sampleRate = sampleRate;
            
            // Reset diagnostics and clear any old queued data
            lock (_playbackLock)
            {
                _playbackPacketsReceived = 0;
                _playbackPacketsPlayed = 0;
                // Queued packets from an earlier call are dropped so they are not played at the
                // start of this one.
                while (_playbackQueue.TryDequeue(out _)) { }
            }

            // IMPORTANT: Do NOT call Reset on the engine — it tears down ALL nodes including
            // the InputNode capture tap. Instead, create a fresh engine only if one doesn't exist yet.
            if (_audioEngine == null)
            {
                // Failures here are only logged, unlike in StartCaptureAsync, so playback still
                // tries to start on a misconfigured session.
                if (_audioSession == null)
                {
                    _audioSession = AVAudioSession.SharedInstance();
                    NSError? err = null;
                    _audioSession.SetCategory(AVAudioSessionCategory.PlayAndRecord, AVAudioSessionCategoryOptions.AllowBluetooth | AVAudioSessionCategoryOptions.DefaultToSpeaker, out err);
                    if (err != null) _logger?.LogError("Failed to set audio session category: {Error}", err.LocalizedDescription);
                    _audioSession.SetMode(AVAudioSession.ModeVoiceChat, out err);
                    if (err != null) _logger?.LogError("Failed to set audio session mode: {Error}", err.LocalizedDescription);
                    _audioSession.SetActive(true, out err);
                    if (err != null) _logger?.LogError("Failed to activate audio session: {Error}", err.LocalizedDescription);
                }
                _audioEngine = new AVAudioEngine();
            }
            // If capture is running, stop the engine before attaching the player node
            bool wasCapturing = _isCapturing;
            if (wasCapturing)
                _audioEngine.Stop(); // Required to rewire the engine graph

            // Stop was requested during setup — abort
            lock (_audioEngineLock)
            {
                // Checked after the engine stop so a concurrent StopCaptureAsync that disposed the
                // engine is noticed before it is used.
                if (_isStopping || _audioEngine == null)
                {
                    _logger?.LogWarning("Stop requested during playback setup, aborting");
                    return;
                }
            }

            // Create player node for playback
            _playerNode = new AVAudioPlayerNode();
            _audioEngine.AttachNode(_playerNode);
            
            // Get output format — use the hardware output rate so no per-packet resampling
            // happens inside the engine.
            var outputNode = _audioEngine.OutputNode;
            var outputFormat = outputNode.GetBusInputFormat(0);
            // Mono Float32 at the output node's own rate, so the engine itself does not resample
            // each scheduled buffer.
            var playbackFormat = new AVAudioFormat(AVAudioCommonFormat.PCMFloat32, outputFormat.SampleRate, CHANNELS, false);
            
            if (playbackFormat == null)
            {
                _logger?.LogError("Failed to create playback format");
                throw new InvalidOperationException("Failed to create playback format");
            }
            
            // Connect player node to output node using preferred format
            _audioEngine.Connect(_playerNode, _audioEngine.OutputNode, playbackFormat);
            
            // Store actual sample rate for playback conversion
            _playbackSampleRate = (int)outputFormat.SampleRate;
            
            // Restart engine if it was capturing; otherwise start it
            if (wasCapturing)
            {
                // Check for stop request BEFORE restarting engine — prevents engine restart after stop
                lock (_audioEngineLock)
                {
                    // Checked again because stop can arrive during the node attach and connect
                    // above; the new player node is disposed before returning.
                    if (_isStopping || _audioEngine == null)
                    {
                        _logger?.LogWarning("Stop requested before engine restart, aborting");
                        if (_playerNode != null)
                        {
                            try { _playerNode.Dispose(); _playerNode = null; } catch { }
                        }
                        return;
                    }
                }
                
                // When capture was running, the engine restarts first and voice processing and the
                // tap are set up afterwards, which is the reverse of the order used in
                // StartCaptureAsync.
                _audioEngine.Prepare();
                NSError? restartErr = null;
                bool restarted = _audioEngine.StartAndReturnError(out restartErr);
                if (restartErr != null || !restarted)
                {
                    _logger?.LogError("Failed to restart audio engine: {Error}", restartErr?.LocalizedDescription ?? "Unknown error");
                    throw new InvalidOperationException("Failed to restart audio engine: " + (restartErr?.LocalizedDescription ?? "Unknown error"));
                }
                
                // Re-enable voice processing after engine restart.
                // Must re-enable here before reinstalling the capture tap.
                var inputNode = _audioEngine.InputNode;
                NSError? vpError3 = null;
                bool vpOk3 = inputNode.SetVoiceProcessingEnabled(true, out vpError3);
                if (vpError3 != null || !vpOk3)
                    _logger?.LogWarning("Failed to re-enable Voice Processing (AEC) after restart: {Error}",
                        vpError3?.LocalizedDescription ?? "Unknown error");
                
                var recordingFormat2 = inputNode.GetBusOutputFormat(0);
                try
                {
                    // There may be no tap on the bus; the failure is logged as a warning and the
                    // install continues.
                    inputNode.RemoveTapOnBus(0);
                }
                catch (Exception ex)
                {
                    _logger?.LogWarning(ex, "Error removing tap (may not exist)");
                }
                // Unlike BuildInputTap, this tap reads _sampleRate on each callback, so later
                // changes to the field take effect immediately.
                inputNode.InstallTapOnBus(0, 8192, recordingFormat2, new AVAudioNodeTapBlock((buffer, when) =>
                {
                    try
                    {
                        _capturePacketCount++;
                        if (!_isCapturing || buffer == null || _onAudioData == null) return;
                        byte[]? audioData = ConvertAudioBufferToBytes(buffer, _sampleRate);
                        if (audioData != null && audioData.Length > 0) _onAudioData(audioData);
                    }
                    catch (Exception ex)
                    {
                        _logger?.LogError(ex, "Exception in audio capture tap (after engine restart)");
                    }
                }));
            }
            else
            {
                _audioEngine.Prepare();
                NSError? startErr = null;
                bool started = _audioEngine.StartAndReturnError(out startErr);
                if (startErr != null || !started)
                {
                    _logger?.LogError("Failed to start audio engine: {Error}", startErr?.LocalizedDescription ?? "Unknown error");
                    throw new InvalidOperationException("Failed to start audio engine: " + (startErr?.LocalizedDescription ?? "Unknown error"));
                }
                // DO NOT call Reset here
            }

            // Start player node
            _playerNode.Play();

            // Reset buffer counter
            lock (_playbackLock)
            {
                // Reset under the playback lock because completion callbacks from the player
                // change this count on another thread.
                _buffersInFlight = 0;
            }

            _isPlaying = true;
            _logger?.LogInformation("Mac audio playback started at {SampleRate}Hz", sampleRate);
            
            await Task.CompletedTask;
        }
        catch (Exception ex)
        {
            _logger?.LogError(ex, "Error starting audio playback");
            throw;
        }
    }

    /// <inheritdoc />
    public async Task WritePlaybackDataAsync(byte[] audioData)
    {
        try
        {
            // Data sent before playback starts or after it stops is discarded, not buffered.
            if (!_isPlaying || audioData == null || audioData.Length == 0)
                return;

            // Queue the PCM data (Int16 from codec)
            _playbackQueue.Enqueue(audioData);
            // Diagnostic count only; it is not used for scheduling decisions.
            _playbackPacketsReceived++;
            
            // Initial scheduling: start playback when we have enough buffers queued
            int queueSize = _playbackQueue.Count;
            
            // First fill waits for 6 queued packets so playback starts with a full cushion; until
            // then, zero in flight means nothing is scheduled.
            if (_buffersInFlight == 0 && queueSize >= MIN_BUFFERS_IN_FLIGHT)
            {
                // First audio packet — fill the pipeline to MIN_BUFFERS_IN_FLIGHT
                ScheduleNextBuffersIfNeeded();
            }
            else if (_buffersInFlight > 0 && _buffersInFlight < MIN_BUFFERS_IN_FLIGHT)
            {
                // Playback running but pipeline dropped below minimum — refill
                ScheduleNextBuffersIfNeeded();
            }
            
            // Drop old data only in extreme cases (queue > 50 packets = ~1 second of unplayed audio)
            if (_playbackQueue.Count > 50)
            {
                // Drop down to 25 packets to maintain smoother growth
                int dropped = 0;
                while (_playbackQueue.Count > 25 && _playbackQueue.TryDequeue(out _))
                {
                    dropped++;
                }
                if (dropped > 0)
                    _logger?.LogWarning("Queue overflow - dropped {Dropped} old packets", dropped);
            }
            
            await Task.CompletedTask;
        }
        catch (Exception ex)
        {
            // Errors are logged and not rethrown, so a failing write never stops the caller's
            // receive loop.
            _logger?.LogError(ex, "Error queuing playback data");
        }
    }

    /// <inheritdoc />
    public async Task StopPlaybackAsync()
    {
        try
        {
            lock (_audioEngineLock)
            {
                // The player node is removed; the engine stays while a capture is running.
                if (_playerNode != null && _isPlaying)
                {
                    _playerNode.Stop();
                    if (_audioEngine != null)
                        _audioEngine.DetachNode(_playerNode);
                    _playerNode.Dispose();
                    _playerNode = null;

                    // Clear queue
                    lock (_playbackLock)
                    {
                        // Cleared under the playback lock so a completion callback cannot
                        // reschedule from the queue mid-clear.
                        while (_playbackQueue.TryDequeue(out _)) { }
                        _buffersInFlight = 0;
                    }

                    _isPlaying = false;
                    // A capture stopped during playback left the engine to it; with neither left
                    // it is torn down here.
                    if (!_isCapturing && _audioEngine != null)
                    {
                        _audioEngine.Stop();
                        _audioEngine.Dispose();
                        _audioEngine = null;
                    }
                    _logger?.LogInformation(
                        "Mac audio playback stopped (received: {Received}, played: {Played})",
                        _playbackPacketsReceived, _playbackPacketsPlayed);
                }
            }
            await Task.CompletedTask;
        }
        catch (Exception ex)
        {
            _logger?.LogError(ex, "Error stopping audio playback");
            throw;
        }
    }

    /// <inheritdoc />
    public Task SetAudioRouteAsync(AudioRoute route)
    {
        // Route selection is not done on this platform; the call completes without effect.
        _logger?.LogDebug("SetAudioRouteAsync called with {Route} - not applicable on Mac desktop", route);
        return Task.CompletedTask;
    }

    /// <inheritdoc />
    public List<AudioDevice> GetAvailableDevices()
    {
        var devices = new List<AudioDevice>();
        try
        {
            if (_audioSession == null)
                _audioSession = AVAudioSession.SharedInstance();

            // Speaker device
            devices.Add(new AudioDevice
            {
                Id = "builtin_speaker",
                Name = "Built-in Speaker",
                Route = AudioRoute.Speaker,
                Direction = AudioDeviceDirection.Output,
            });

            // Built-in microphone
            devices.Add(new AudioDevice
            {
                Id = "builtin_mic",
                Name = "Built-in Microphone",
                Route = AudioRoute.BuiltIn,
                Direction = AudioDeviceDirection.Input,
            });

            // Available audio ports (headphones, Bluetooth devices, external devices)
            var availableInputs = _audioSession.AvailableInputs;
            if (availableInputs != null)
            {
                foreach (var port in availableInputs)
                {
                    // The built-in mic is skipped because it is already added above as
                    // builtin_mic.
                    if (port.PortType == AVAudioSession.PortBuiltInMic)
                        continue;
                    
                    // Any external input not recognised as Bluetooth is reported with the BuiltIn
                    // route.
                    var route = AudioRoute.BuiltIn;
                    if (port.PortType == AVAudioSession.PortBluetoothHfp || 
                        (string)port.PortType == "BluetoothA2DPOutput" ||
                        (string)port.PortType == "BluetoothLE")
                    {
                        route = AudioRoute.Bluetooth;
                    }
                    
                    devices.Add(new AudioDevice
                    {
                        Id = port.UID,
                        Name = port.PortName,
                        Route = route,
                        Direction = AudioDeviceDirection.Input,
                    });
                }
            }
        }
        catch (Exception ex)
        {
            _logger?.LogError(ex, "Error getting available audio devices");
        }
        return devices;
    }

    /// <inheritdoc />
    public Task SetInputDeviceAsync(string deviceId)
    {
        try
        {
            var session = AVAudioSession.SharedInstance();
            var availableInputs = session.AvailableInputs;
            if (availableInputs != null)
            {
                // Matches by display name or port type; an unknown id leaves the current input
                // unchanged with no log.
                var port = availableInputs.FirstOrDefault(p => p.PortName == deviceId || p.PortType.ToString() == deviceId);
                if (port != null)
                {
                    session.SetPreferredInput(port, out var error);
                    if (error != null)
                        _logger?.LogWarning("Failed to set input device {DeviceId}: {Error}", deviceId, error.LocalizedDescription);
                    else
                        _logger?.LogInformation("Set input device to {DeviceName}", port.PortName);
                }
            }
        }
        catch (Exception ex)
        {
            _logger?.LogWarning(ex, "Error setting input device {DeviceId}", deviceId);
        }
        return Task.CompletedTask;
    }

    /// <inheritdoc />
    public Task SetOutputDeviceAsync(string deviceId)
    {
        try
        {
            var session = AVAudioSession.SharedInstance();
            // Any id containing "speaker", case-insensitive, forces the speaker; every other id
            // clears the override. The error results are not checked.
            if (deviceId.Contains("speaker", StringComparison.OrdinalIgnoreCase))
            {
                session.OverrideOutputAudioPort(AVAudioSessionPortOverride.Speaker, out var error);
                _logger?.LogInformation("Set output to speaker");
            }
            else
            {
                session.OverrideOutputAudioPort(AVAudioSessionPortOverride.None, out var error);
                _logger?.LogInformation("Set output to default (non-speaker)");
            }
        }
        catch (Exception ex)
        {
            _logger?.LogWarning(ex, "Error setting output device {DeviceId}", deviceId);
        }
        return Task.CompletedTask;
    }

    /// <summary>
    /// Schedules buffers to maintain constant playback - called initially and when pipeline needs refilling
    /// </summary>
    private void ScheduleNextBuffersIfNeeded()
    {
        try
        {
            if (!_isPlaying || _playerNode == null || _audioEngine == null)
                return;

            // Keep scheduling buffers until we reach minimum in-flight count or queue is empty.
            // Held under the playback lock so writers and completion callbacks schedule one at a time.
            lock (_playbackLock)
            while (true)
            {
                // Get next buffer from queue
                byte[]? nextPacket;
                // The in-flight cap is checked before dequeueing so a packet is never taken off
                // the queue and then left unscheduled.
                if (_buffersInFlight >= MIN_BUFFERS_IN_FLIGHT || !_playbackQueue.TryDequeue(out nextPacket))
                {
                    // Either we have enough buffers scheduled, or queue is empty
                    break;
                }

                if (nextPacket == null || nextPacket.Length == 0)
                    continue;

                try
                {
                    // Convert Int16 to Float32 buffer (use actual packet size, no fixed chunk size)
                    var floatBuffer = ConvertBytesToAudioBuffer(nextPacket);
                    
                    if (floatBuffer == null || floatBuffer.FrameLength == 0)
                    {
                        _logger?.LogWarning(
                            "Failed to convert audio data to buffer (size {Size})", nextPacket.Length);
                        // A packet that fails to convert is dropped and the loop moves on to the
                        // next one.
                        continue;
                    }

                    // Schedule buffer with completion handler
                    _playerNode.ScheduleBuffer(floatBuffer, () => OnBufferComplete());
                    
                    // Track this buffer
                    lock (_playbackLock)
                    {
                        _buffersInFlight++;
                    }
                    
                    _playbackPacketsPlayed++;
                }
                catch (Exception ex)
                {
                    _logger?.LogError(ex, "Error scheduling playback buffer #{Count}", _playbackPacketsPlayed + 1);
                }
            }
        }
        catch (Exception ex)
        {
            _logger?.LogError(ex, "Error scheduling buffers");
        }
    }

    /// <summary>
    /// Called when a buffer finishes playing - decrement counter and schedule next buffer
    /// </summary>
    private void OnBufferComplete()
    {
        try
        {
            lock (_playbackLock)
            {
                _buffersInFlight--;
                // Clamped because StopPlaybackAsync resets the count to zero while buffers may
                // still complete afterwards.
                if (_buffersInFlight < 0) _buffersInFlight = 0;
            }

            // Immediately schedule more buffers to keep playback continuous
            ScheduleNextBuffersIfNeeded();
        }
        catch (Exception ex)
        {
            _logger?.LogError(ex, "Error in buffer completion callback");
        }
    }

    /// <summary>
    /// Converts AVAudioPcmBuffer to byte array with sample rate conversion
    /// </summary>
    private byte[]? ConvertAudioBufferToBytes(AVAudioPcmBuffer buffer, int targetSampleRate)
    {
        try
        {
            if (buffer.FrameLength == 0)
                return null;

            // Create conversion format (Int16 at target sample rate)
            var conversionFormat = new AVAudioFormat(AVAudioCommonFormat.PCMInt16, targetSampleRate, CHANNELS, true);
            if (conversionFormat == null)
            {
                _logger?.LogError("Failed to create target format");
                return null;
            }

            // Create audio converter for sample rate conversion
            var converter = new AVAudioConverter(buffer.Format, conversionFormat);
            if (converter == null)
            {
                _logger?.LogError("Failed to create audio converter");
                return null;
            }

            // Calculate output frame count based on sample rate ratio
            double sampleRateRatio = ((int)buffer.Format.SampleRate) / (double)targetSampleRate;
            // Worked example: 48000 Hz input to 8000 Hz gives a ratio of 6, so 4800 input frames
            // give 800 output frames, plus 1 for rounding.
            uint outputFrames = (uint)(buffer.FrameLength / sampleRateRatio) + 1;

            // Create output buffer with exact size needed
            var outputBuffer = new AVAudioPcmBuffer(conversionFormat, outputFrames);
            if (outputBuffer == null)
            {
                _logger?.LogError("Failed to create output buffer");
                return null;
            }

            // Convert audio with proper format conversion
            bool conversionComplete = false;

            // Input handler provides the buffer to convert
            AVAudioBuffer InputHandler(uint packetCount, out AVAudioConverterInputStatus inputStatus)
            {
                if (!conversionComplete)
                {
                    // Hands the tap buffer over exactly once; the second request reports no data
                    // so this call ends instead of waiting.
                    conversionComplete = true;
                    inputStatus = AVAudioConverterInputStatus.HaveData;
                    return buffer;
                }
                inputStatus = AVAudioConverterInputStatus.NoDataNow;
                return null!;
            }

            NSError? conversionError;
            var conversionStatus = converter.ConvertToBuffer(outputBuffer, out conversionError, InputHandler);

            if (conversionStatus == AVAudioConverterOutputStatus.Error || conversionError != null)
            {
                _logger?.LogError("Conversion failed: {Error}", conversionError?.LocalizedDescription ?? conversionStatus.ToString());
                return null;
            }

            // Check if conversion produced valid output
            if (outputBuffer.FrameLength == 0)
            {
                _logger?.LogWarning("Conversion produced no output");
                return null;
            }

            // Extract Int16 data from converted buffer
            int dataLength = (int)outputBuffer.FrameLength * 2;
            var audioData = new byte[dataLength];
            // Int16ChannelData points to an array of channel pointers; the first entry is the mono
            // channel's samples.
            IntPtr ptr = Marshal.ReadIntPtr(outputBuffer.Int16ChannelData);
            Marshal.Copy(ptr, audioData, 0, dataLength);

            return audioData;
        }
        catch (Exception ex)
        {
            _logger?.LogError(ex, "Error converting audio buffer to bytes");
            return null;
        }
    }

    /// <summary>
    /// Converts byte array (Int16 PCM) to AVAudioPcmBuffer (Float32 with sample rate conversion)
    /// Uses persistent AVAudioConverter + Marshal.Copy for direct memory access
    /// </summary>
    private unsafe AVAudioPcmBuffer? ConvertBytesToAudioBuffer(byte[]? data)
    {
        try
        {
            if (data == null || data.Length == 0)
                return null;

            // Number of INT16 samples to process
            int samplesToProcess = (int)(data.Length / 2);

            // FAST PATH: Codec rate matches hardware rate — no resampling needed.
            // Direct Int16→Float32 conversion with zero AVAudioConverter overhead.
            if (_sampleRate == _playbackSampleRate)
            {
                if (_playbackDestFormat == null)
                {
                    _playbackDestFormat = new AVAudioFormat(
                        AVAudioCommonFormat.PCMFloat32,
                        _playbackSampleRate, 1, false);
                    _logger?.LogInformation(
                        "[AUDIO-CONVERT] Codec rate matches hardware rate ({Rate}Hz) — Int16→Float32 only, no resampling",
                        _playbackSampleRate);
                }

                var directBuffer = new AVAudioPcmBuffer(
                    _playbackDestFormat!,
                    (uint)samplesToProcess);
                if (directBuffer?.FloatChannelData == IntPtr.Zero)
                {
                    _logger?.LogError("[AUDIO-CONVERT] Failed to create direct Float32 buffer");
                    return null;
                }

                float** directChannelData = (float**)directBuffer!.FloatChannelData;
                float* directFloatData = directChannelData[0];

                fixed (byte* rawPtr = data)
                {
                    short* int16Data = (short*)rawPtr;
                    for (int i = 0; i < samplesToProcess; i++)
                        directFloatData[i] = int16Data[i] / 32768.0f;
                }

                directBuffer.FrameLength = (uint)samplesToProcess;
                return directBuffer;
            }

            // SLOW PATH: Codec rate differs from hardware rate — resampling required.
            // Create converter on first use only — persistent converter preserves inter-packet
            // state for smooth resampling without discontinuities between packets.
            if (_playbackConverter == null || _playbackSourceFormat == null || _playbackDestFormat == null
                || _playbackSourceFormat.SampleRate != _sampleRate || _playbackDestFormat.SampleRate != _playbackSampleRate)
            {
                _playbackSourceFormat = new AVAudioFormat(
                    AVAudioCommonFormat.PCMInt16,
                    _sampleRate, CHANNELS, true);
                _playbackDestFormat = new AVAudioFormat(
                    AVAudioCommonFormat.PCMFloat32,
                    _playbackSampleRate, CHANNELS, false);
                _playbackConverter?.Dispose();
                _playbackConverter = new AVAudioConverter(_playbackSourceFormat!, _playbackDestFormat!);
                if (_playbackConverter == null)
                {
                    _logger?.LogError("[AUDIO-CONVERT] Failed to create AVAudioConverter");
                    return null;
                }
                _logger?.LogInformation(
                    "[AUDIO-CONVERT] Created persistent AVAudioConverter: Int16/{InputRate}Hz → Float32/{OutputRate}Hz",
                    _sampleRate, _playbackSampleRate);
            }

            // Source: INT16 at codec sample rate
            var sourceBuffer = new AVAudioPcmBuffer(_playbackSourceFormat!, (uint)samplesToProcess);
            if (sourceBuffer == null)
            {
                _logger?.LogError("[AUDIO-CONVERT] Failed to allocate source buffer");
                return null;
            }

            unsafe
            {
                var sourceAudioBufferList = sourceBuffer.MutableAudioBufferList;
                if (sourceAudioBufferList == null || sourceAudioBufferList.Count == 0)
                {
                    _logger?.LogError("[AUDIO-CONVERT] Source buffer has no AudioBufferList");
                    return null;
                }

                var sourceAudioBuffer = sourceAudioBufferList[0];
                if (sourceAudioBuffer.Data == IntPtr.Zero)
                {
                    _logger?.LogError("[AUDIO-CONVERT] Source AudioBuffer.Data is null");
                    return null;
                }

                // Copy INT16 PCM data directly into buffer using Marshal.Copy
                System.Runtime.InteropServices.Marshal.Copy(data, 0, sourceAudioBuffer.Data, data.Length);
                sourceBuffer.FrameLength = (uint)samplesToProcess;

                // Calculate target output samples at higher rate
                uint targetSamples = (uint)((long)samplesToProcess * _playbackSampleRate / _sampleRate);

                // Destination: FLOAT32 at hardware sample rate
                var destBuffer = new AVAudioPcmBuffer(_playbackDestFormat!, targetSamples * 2);
                if (destBuffer == null || destBuffer.FloatChannelData == IntPtr.Zero)
                {
                    _logger?.LogError("[AUDIO-CONVERT] Failed to create destination buffer");
                    return null;
                }

                // Convert source → destination with the persistent converter
                bool inputConsumed = false;

                // Provides the source buffer to the converter once per ConvertToBuffer call
                AVAudioBuffer PlaybackInputProvider(uint packetCount, out AVAudioConverterInputStatus inputStatus)
                {
                    // Returns the source once, then NoDataNow, so the persistent converter keeps
                    // its leftover state for the next packet instead of being flushed.
                    if (!inputConsumed)
                    {
                        inputConsumed = true;
                        inputStatus = AVAudioConverterInputStatus.HaveData;
                        return sourceBuffer;
                    }
                    inputStatus = AVAudioConverterInputStatus.NoDataNow;
                    return null!;
                }

                NSError? error;
                var status = _playbackConverter.ConvertToBuffer(
                    destBuffer,
                    out error,
                    PlaybackInputProvider);

                if (status == AVAudioConverterOutputStatus.Error || error != null)
                {
                    _logger?.LogError("[AUDIO-CONVERT] AVAudioConverter error: {Error}",
                        error?.LocalizedDescription ?? status.ToString());
                    return null;
                }

                // The converter may hold back frames on a packet, giving zero output; that packet
                // then yields no buffer.
                return destBuffer.FrameLength > 0 ? destBuffer : null;
            }
        }
        catch (Exception ex)
        {
            _logger?.LogError(ex, "Error converting bytes to audio buffer, DataSize: {Size}", data?.Length ?? -1);
            return null;
        }
    }

    /// <summary>
    /// Handles audio route changes (device plugged in/out)
    /// </summary>
    private void OnAudioRouteChanged(NSNotification notification)
    {
        try
        {
            _logger?.LogInformation("Audio route changed");
            // Raised from the notification center's thread, so handlers that touch UI must switch
            // threads themselves.
            AudioDevicesChanged?.Invoke(this, EventArgs.Empty);
        }
        catch (Exception ex)
        {
            _logger?.LogError(ex, "Error handling audio route change");
        }
    }

    /// <summary>
    /// Dispose resources
    /// </summary>
    public void Dispose()
    {
        try
        {
            // The engine is torn down only when capture is active; playback alone leaves it in
            // place.
            if (_isCapturing)
            {
                lock (_audioEngineLock)
                {
                    if (_audioEngine != null)
                    {
                        try { _audioEngine.InputNode.RemoveTapOnBus(0); } catch { }
                        _audioEngine.Stop();
                        _audioEngine.Dispose();
                        _audioEngine = null;
                    }
                    _isCapturing = false;
                }
            }
            
            if (_isPlaying)
            {
                if (_playerNode != null)
                {
                    try { _playerNode.Stop(); } catch { }
                    try { _playerNode.Dispose(); } catch { }
                    _playerNode = null;
                }
                _isPlaying = false;
            }
            
            // The session is deactivated without checking the error, since disposal continues
            // regardless.
            if (_audioSession != null)
            {
                NSError? error = null;
                _audioSession.SetActive(false, out error);
            }
            
            // Remove route change observer
            if (_routeChangeObserver != null)
            {
                NSNotificationCenter.DefaultCenter.RemoveObserver(_routeChangeObserver);
                _routeChangeObserver = null;
            }
        }
        catch (Exception ex)
        {
            _logger?.LogError(ex, "Error disposing MacAudioService");
        }
    }
}
