// Stands in for AVFoundation's AVAudioSession on the host: one built-in microphone and the
// built-in speaker at 48 kHz; category, mode, activation and routing choices are kept.
using Foundation;
using Stubs.MacHost;

namespace AVFoundation;

public enum AVAudioSessionCategory
{
    Ambient,
    SoloAmbient,
    Playback,
    Record,
    PlayAndRecord,
    AudioProcessing,
    MultiRoute,
}

[Flags]
public enum AVAudioSessionCategoryOptions : ulong
{
    MixWithOthers = 1,
    DuckOthers = 2,
    AllowBluetooth = 4,
    DefaultToSpeaker = 8,
}

public enum AVAudioSessionPortOverride : ulong
{
    None = 0,
    Speaker = 0x73706b72,
}

public class AVAudioSessionPortDescription : NSObject
{
    internal AVAudioSessionPortDescription(NSString portType, string portName, string uid)
    {
        PortType = portType;
        PortName = portName;
        UID = uid;
    }

    public NSString PortType { get; }

    public string PortName { get; }

    public string UID { get; }
}

public class AVAudioSession : NSObject
{
    private readonly AVAudioSessionPortDescription _builtInMic = new(PortBuiltInMic, "Built-in Microphone", "BuiltInMicrophoneDevice");

    public static NSString RouteChangeNotification { get; } = new("AVAudioSessionRouteChangeNotification");

    public static NSString ModeVoiceChat { get; } = new("AVAudioSessionModeVoiceChat");

    public static NSString PortBuiltInMic { get; } = new("MicrophoneBuiltIn");

    public static NSString PortBluetoothHfp { get; } = new("BluetoothHFP");

    // After the port names: static fields are set in the order written, and the shared session's
    // built-in microphone takes PortBuiltInMic.
    private static readonly AVAudioSession _shared = new();

    public static AVAudioSession SharedInstance() => _shared;

    public AVAudioSessionCategory Category { get; private set; } = AVAudioSessionCategory.SoloAmbient;

    public AVAudioSessionCategoryOptions CategoryOptions { get; private set; }

    public NSString? Mode { get; private set; }

    public bool Active { get; private set; }

    public AVAudioSessionPortDescription? PreferredInput { get; private set; }

    public AVAudioSessionPortOverride OutputOverride { get; private set; }

    public double SampleRate => AudioDevices.HardwareSampleRate;

    /// <summary>
    /// Always the built-in microphone alone: no Bluetooth HFP port appears here even with
    /// AllowBluetooth set, and no route change is ever posted.
    /// </summary>
    public AVAudioSessionPortDescription[] AvailableInputs => new[] { _builtInMic };

    public bool SetCategory(AVAudioSessionCategory category, AVAudioSessionCategoryOptions options, out NSError? outError)
    {
        outError = null;
        Category = category;
        CategoryOptions = options;
        return true;
    }

    public bool SetMode(NSString mode, out NSError? error)
    {
        error = null;
        Mode = mode;
        return true;
    }

    public bool SetActive(bool beActive, out NSError? outError)
    {
        outError = null;
        Active = beActive;
        return true;
    }

    public bool SetPreferredInput(AVAudioSessionPortDescription? inPort, out NSError? outError)
    {
        outError = null;
        PreferredInput = inPort;
        return true;
    }

    /// <summary>
    /// The override is kept without a category check, whereas the system returns an error unless
    /// the category is PlayAndRecord.
    /// </summary>
    public bool OverrideOutputAudioPort(AVAudioSessionPortOverride portOverride, out NSError? outError)
    {
        outError = null;
        OutputOverride = portOverride;
        return true;
    }
}
