// Stands in for AVFoundation's AVAudioPlayer (recordings played from memory) and AVCaptureDevice's
// microphone permission. The player reads WAV data; its position runs in real time while playing
// and FinishedPlaying is raised on the main loop at the end. The permission starts as the
// environment variable MACHOST_MICROPHONE says (authorized, denied, restricted; unset: not
// determined); asking while not determined shows the prompt on the console and the answer is
// allow.
using System.Diagnostics;
using Foundation;
using Stubs.MacHost;

namespace AVFoundation;

public class AVStatusEventArgs : EventArgs
{
    public AVStatusEventArgs(bool status) => Status = status;

    public bool Status { get; }
}

public class AVAudioPlayer : NSObject
{
    private readonly Stopwatch _clock = new();
    private double _offset;
    private IDisposable? _end;

    private AVAudioPlayer(double duration) => Duration = duration;

    public event EventHandler<AVStatusEventArgs>? FinishedPlaying;

    public double Duration { get; }

    public bool Playing { get; private set; }

    public double CurrentTime
    {
        get => Math.Min(_offset + _clock.Elapsed.TotalSeconds, Duration);
        set
        {
            _offset = Math.Clamp(value, 0, Duration);
            _clock.Reset();
            if (Playing)
            {
                _clock.Start();
                ScheduleEnd();
            }
        }
    }

    public static AVAudioPlayer? FromData(NSData data, out NSError? error)
    {
        try
        {
            var samples = WavFile.Read(data.ToArray(), out var rate);
            error = null;
            return new AVAudioPlayer(samples.Length / rate);
        }
        catch (InvalidDataException ex)
        {
            error = new NSError(new NSString("NSOSStatusErrorDomain"), 1954115647, ex.Message);
            return null;
        }
    }

    public bool PrepareToPlay() => true;

    public bool Play()
    {
        if (!Playing)
        {
            Playing = true;
            _clock.Start();
            ScheduleEnd();
        }
        return true;
    }

    public void Pause()
    {
        Playing = false;
        _offset = CurrentTime;
        _clock.Reset();
        _end?.Dispose();
    }

    public void Stop() => Pause();

    private void ScheduleEnd()
    {
        _end?.Dispose();
        _end = MainLoop.Current.PostDelayed(TimeSpan.FromSeconds(Duration - CurrentTime), () =>
        {
            if (!Playing)
                return;
            Playing = false;
            _offset = 0;
            _clock.Reset();
            FinishedPlaying?.Invoke(this, new AVStatusEventArgs(true));
        });
    }

    protected override void Dispose(bool disposing)
    {
        _end?.Dispose();
        base.Dispose(disposing);
    }
}

public enum AVAuthorizationMediaType
{
    Video,
    Audio,
}

public enum AVAuthorizationStatus : long
{
    NotDetermined,
    Restricted,
    Denied,
    Authorized,
}

public delegate void AVRequestAccessStatus(bool accessGranted);

public class AVCaptureDevice : NSObject
{
    private static AVAuthorizationStatus? _microphone;

    public static AVAuthorizationStatus GetAuthorizationStatus(AVAuthorizationMediaType mediaType)
    {
        _microphone ??= Environment.GetEnvironmentVariable("MACHOST_MICROPHONE")?.ToLowerInvariant() switch
        {
            "authorized" => AVAuthorizationStatus.Authorized,
            "denied" => AVAuthorizationStatus.Denied,
            "restricted" => AVAuthorizationStatus.Restricted,
            _ => AVAuthorizationStatus.NotDetermined,
        };
        return _microphone.Value;
    }

    /// <summary>
    /// The answer comes back on another thread, as the system's does.
    /// </summary>
    public static void RequestAccessForMediaType(AVAuthorizationMediaType mediaType, AVRequestAccessStatus completion)
    {
        var status = GetAuthorizationStatus(mediaType);
        if (status == AVAuthorizationStatus.NotDetermined)
        {
            Console.WriteLine($"[MacHost] the app asks to use the {mediaType.ToString().ToLowerInvariant()}: allowed");
            _microphone = status = AVAuthorizationStatus.Authorized;
        }
        var granted = status == AVAuthorizationStatus.Authorized;
        ThreadPool.QueueUserWorkItem(_ => completion(granted));
    }
}
