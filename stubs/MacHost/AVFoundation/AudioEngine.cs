// Stands in for AVFoundation's AVAudioEngine and its nodes on the host's audio devices
// (Stubs.MacHost.AudioDevices). While the engine runs, a tap on the input node receives the
// microphone every 100 ms in the input node's format (48 kHz, Float32, mono), and buffers scheduled
// on a connected, playing player node reach the speaker in real time, each buffer's completion
// handler running once it has been played.
using Foundation;
using Stubs.MacHost;

namespace AVFoundation;

public delegate void AVAudioNodeTapBlock(AVAudioPcmBuffer buffer, AVAudioTime when);

public class AVAudioNode : NSObject
{
    internal static readonly AVAudioFormat HardwareFormat =
        new(AVAudioCommonFormat.PCMFloat32, AudioDevices.HardwareSampleRate, 1, false);

    public AVAudioEngine? Engine { get; internal set; }

    /// <summary>
    /// Every node and bus reports the same fixed mono Float32 format at the host rate in this stub,
    /// whereas AVFoundation gives each node and bus its own format, set by the hardware or by its
    /// connections.
    /// </summary>
    public AVAudioFormat GetBusInputFormat(nuint bus) => HardwareFormat;

    public AVAudioFormat GetBusOutputFormat(nuint bus) => HardwareFormat;
}

public class AVAudioIONode : AVAudioNode
{
    public bool VoiceProcessingEnabled { get; private set; }

    /// <summary>
    /// Voice processing can only be switched while the engine is stopped.
    /// </summary>
    public bool SetVoiceProcessingEnabled(bool enabled, out NSError? outError)
    {
        outError = null;
        if (Engine?.Running == true)
        {
            outError = new NSError(new NSString("com.apple.coreaudio.avfaudio"), -10849, "the engine is running");
            return false;
        }
        VoiceProcessingEnabled = enabled;
        return true;
    }
}

public class AVAudioInputNode : AVAudioIONode
{
    private AVAudioNodeTapBlock? _tap;
    private uint _tapFrames;
    private CancellationTokenSource? _clock;

    /// <summary>
    /// A bus holds one tap; installing a second throws, as it does on the Mac.
    /// </summary>
    public void InstallTapOnBus(nuint bus, uint bufferSize, AVAudioFormat? format, AVAudioNodeTapBlock tapBlock)
    {
        lock (this)
        {
            if (_tap != null)
                throw new InvalidOperationException("required condition is false: nullptr == Tap()");
            _tap = tapBlock;
            _tapFrames = Math.Min(bufferSize, (uint)(AudioDevices.HardwareSampleRate / 10));
        }
        if (Engine?.Running == true)
            StartClock();
    }

    public void RemoveTapOnBus(nuint bus)
    {
        lock (this)
            _tap = null;
        StopClock();
    }

    internal void StartClock()
    {
        lock (this)
        {
            if (_tap == null || _clock != null)
                return;
            _clock = AudioDevices.RunClock("MacHost microphone", TimeSpan.FromSeconds(_tapFrames / AudioDevices.HardwareSampleRate), Deliver);
        }
    }

    internal void StopClock()
    {
        lock (this)
        {
            _clock?.Cancel();
            _clock = null;
        }
    }

    private void Deliver()
    {
        AVAudioNodeTapBlock? tap;
        uint frames;
        lock (this)
        {
            tap = _tap;
            frames = _tapFrames;
        }
        if (tap == null)
            return;
        var samples = AudioDevices.ReadMicrophone((int)frames);
        var buffer = new AVAudioPcmBuffer(HardwareFormat, frames) { FrameLength = frames };
        for (int i = 0; i < samples.Length; i++)
            buffer.Write(i, 0, samples[i]);
        tap(buffer, new AVAudioTime());
    }
}

public class AVAudioOutputNode : AVAudioIONode
{
}

public class AVAudioPlayerNode : AVAudioNode
{
    private readonly Queue<(AVAudioPcmBuffer buffer, Action? done)> _scheduled = new();
    private CancellationTokenSource? _clock;
    private (AVAudioPcmBuffer buffer, Action? done)? _current;
    private int _currentPlayed;

    public bool Playing { get; private set; }

    internal bool Connected { get; set; }

    public void ScheduleBuffer(AVAudioPcmBuffer buffer, Action? completionHandler)
    {
        lock (_scheduled)
            _scheduled.Enqueue((buffer, completionHandler));
    }

    public void Play()
    {
        Playing = true;
        if (Engine?.Running == true)
            StartClock();
    }

    /// <summary>
    /// Stopping drops what is scheduled; the completion handlers of the dropped buffers run.
    /// </summary>
    public void Stop()
    {
        Playing = false;
        StopClock();
        var dropped = new List<Action?>();
        lock (_scheduled)
        {
            if (_current != null)
                dropped.Add(_current.Value.done);
            _current = null;
            while (_scheduled.Count > 0)
                dropped.Add(_scheduled.Dequeue().done);
        }
        foreach (var done in dropped)
            done?.Invoke();
    }

    internal void StartClock()
    {
        lock (_scheduled)
        {
            if (!Playing || !Connected || _clock != null)
                return;
            _clock = AudioDevices.RunClock("MacHost speaker", TimeSpan.FromMilliseconds(10), Render);
        }
    }

    internal void StopClock()
    {
        lock (_scheduled)
        {
            _clock?.Cancel();
            _clock = null;
        }
    }

    /// <summary>
    /// Plays the next 10 ms from the scheduled buffers; a gap with nothing scheduled is silence
    /// and is not written.
    /// </summary>
    private void Render()
    {
        var frames = (int)(AudioDevices.HardwareSampleRate / 100);
        var output = new List<float>(frames);
        var finished = new List<Action?>();
        lock (_scheduled)
        {
            while (output.Count < frames)
            {
                if (_current == null)
                {
                    if (_scheduled.Count == 0)
                        break;
                    _current = _scheduled.Dequeue();
                    _currentPlayed = 0;
                }
                var buffer = _current.Value.buffer;
                while (output.Count < frames && _currentPlayed < buffer.FrameLength)
                    output.Add(buffer.Read(_currentPlayed++, 0));
                if (_currentPlayed >= buffer.FrameLength)
                {
                    finished.Add(_current.Value.done);
                    _current = null;
                }
            }
        }
        if (output.Count > 0)
            AudioDevices.PlayToSpeaker(output.ToArray());
        foreach (var done in finished)
            done?.Invoke();
    }
}

public class AVAudioEngine : NSObject
{
    private readonly List<AVAudioNode> _attached = new();
    private AVAudioInputNode? _input;
    private AVAudioOutputNode? _output;

    public AVAudioInputNode InputNode => _input ??= new AVAudioInputNode { Engine = this };

    public AVAudioOutputNode OutputNode => _output ??= new AVAudioOutputNode { Engine = this };

    public bool Running { get; private set; }

    public void AttachNode(AVAudioNode node)
    {
        node.Engine = this;
        _attached.Add(node);
    }

    public void DetachNode(AVAudioNode node)
    {
        if (node is AVAudioPlayerNode player)
        {
            player.StopClock();
            player.Connected = false;
        }
        node.Engine = null;
        _attached.Remove(node);
    }

    /// <summary>
    /// In this stub, only a player node connected straight to the output node is recorded and the
    /// format is ignored; AVAudioEngine links any two nodes, such as through a mixer, in the given
    /// format.
    /// </summary>
    public void Connect(AVAudioNode sourceNode, AVAudioNode targetNode, AVAudioFormat? format)
    {
        if (sourceNode is AVAudioPlayerNode player && targetNode is AVAudioOutputNode)
            player.Connected = true;
    }

    public void DisconnectNodeOutput(AVAudioNode node)
    {
        if (node is AVAudioPlayerNode player)
        {
            player.StopClock();
            player.Connected = false;
        }
    }

    /// <summary>
    /// Does nothing in this stub; AVAudioEngine's prepare preallocates the resources the engine
    /// needs to start.
    /// </summary>
    public void Prepare()
    {
    }

    /// <summary>
    /// Always succeeds in this stub, while AVAudioEngine's start can fail and report an error, for
    /// example when no audio device is available.
    /// </summary>
    public bool StartAndReturnError(out NSError? outError)
    {
        outError = null;
        Running = true;
        _input?.StartClock();
        foreach (var player in _attached.OfType<AVAudioPlayerNode>())
            player.StartClock();
        return true;
    }

    public void Stop()
    {
        Running = false;
        _input?.StopClock();
        foreach (var player in _attached.OfType<AVAudioPlayerNode>())
            player.StopClock();
    }

    protected override void Dispose(bool disposing)
    {
        Stop();
        base.Dispose(disposing);
    }
}
