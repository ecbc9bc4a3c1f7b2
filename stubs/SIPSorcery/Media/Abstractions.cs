// Stands in for SIPSorceryMedia.Abstractions: the audio format description, the audio
// source/sink interfaces and their delegates, as the codecs and AudioServiceAdapter use them.
namespace SIPSorceryMedia.Abstractions;

public enum AudioCodecsEnum
{
    PCMU,
    PCMA,
    G722,
    OPUS,
    Dynamic,
    Unknown
}

/// <summary>Payload types with a static assignment (RFC 3551).</summary>
public enum SDPWellKnownMediaFormatsEnum
{
    PCMU = 0,
    PCMA = 8,
    G722 = 9
}

public enum AudioSamplingRatesEnum
{
    Rate8KHz = 8000,
    Rate16KHz = 16000,
    Rate48KHz = 48000
}

/// <summary>One audio format as offered in SDP: payload type, rtpmap name, rates and fmtp.</summary>
public readonly struct AudioFormat
{
    public AudioCodecsEnum Codec { get; }
    public int FormatID { get; }
    public string FormatName { get; }
    /// <summary>Sample rate of the PCM the codec works on.</summary>
    public int ClockRate { get; }
    /// <summary>Rate of the RTP timestamp (G722 keeps 8000 for its 16 kHz audio).</summary>
    public int RtpClockRate { get; }
    public int ChannelCount { get; }
    public string Parameters { get; }

    public AudioFormat(SDPWellKnownMediaFormatsEnum knownFormat)
        : this((AudioCodecsEnum)Enum.Parse(typeof(AudioCodecsEnum), knownFormat.ToString()), (int)knownFormat)
    {
    }

    public AudioFormat(AudioCodecsEnum codec, int formatID, int clockRate = 8000, int channelCount = 1, string parameters = null)
    {
        Codec = codec;
        FormatID = formatID;
        FormatName = codec.ToString();
        ClockRate = codec == AudioCodecsEnum.G722 ? 16000 : codec == AudioCodecsEnum.OPUS ? 48000 : clockRate;
        RtpClockRate = codec == AudioCodecsEnum.OPUS ? 48000 : codec == AudioCodecsEnum.G722 ? 8000 : clockRate;
        ChannelCount = codec == AudioCodecsEnum.OPUS ? 2 : channelCount;
        Parameters = parameters;
    }

    /// <summary>A format known by its rtpmap name; names that match no codec are Dynamic.</summary>
    public AudioFormat(int formatID, string formatName, int clockRate = 8000, int channelCount = 1, string parameters = null)
    {
        Codec = Enum.TryParse<AudioCodecsEnum>(formatName, true, out var c) && c != AudioCodecsEnum.Dynamic
            && c != AudioCodecsEnum.Unknown ? c : AudioCodecsEnum.Dynamic;
        FormatID = formatID;
        FormatName = formatName;
        ClockRate = Codec == AudioCodecsEnum.G722 ? 16000 : clockRate;
        RtpClockRate = clockRate;
        ChannelCount = channelCount;
        Parameters = parameters;
    }
}

public class EncodedAudioFrame
{
}

public delegate void EncodedSampleDelegate(uint durationRtpUnits, byte[] sample);
public delegate void RawAudioSampleDelegate(AudioSamplingRatesEnum samplingRate, uint durationMilliseconds, short[] sample);
public delegate void SourceErrorDelegate(string errorMessage);

public interface IAudioSource
{
    event EncodedSampleDelegate OnAudioSourceEncodedSample;
    event RawAudioSampleDelegate OnAudioSourceRawSample;
    event SourceErrorDelegate OnAudioSourceError;
    event Action<EncodedAudioFrame> OnAudioSourceEncodedFrameReady;

    List<AudioFormat> GetAudioSourceFormats();
    void SetAudioSourceFormat(AudioFormat audioFormat);
    void RestrictFormats(Func<AudioFormat, bool> filter);
    Task StartAudio();
    Task PauseAudio();
    Task ResumeAudio();
    Task CloseAudio();
    bool IsAudioSourcePaused();
    bool HasEncodedAudioSubscribers();
    void ExternalAudioSourceRawSample(AudioSamplingRatesEnum samplingRate, uint durationMilliseconds, short[] sample);
}

public interface IAudioSink
{
    event SourceErrorDelegate OnAudioSinkError;

    List<AudioFormat> GetAudioSinkFormats();
    void SetAudioSinkFormat(AudioFormat audioFormat);
    void GotAudioRtp(System.Net.IPEndPoint remoteEndPoint, uint ssrc, uint seqnum, uint timestamp, int payloadID, bool marker, byte[] payload);
    void GotEncodedMediaFrame(EncodedAudioFrame frame);
    Task StartAudioSink();
    Task PauseAudioSink();
    Task ResumeAudioSink();
    Task CloseAudioSink();
}
