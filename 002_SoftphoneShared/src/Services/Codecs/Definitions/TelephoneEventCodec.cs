using Microsoft.Extensions.Logging;
using SIPSorceryMedia.Abstractions;
using DataModels.Enums;

namespace Softphone.Shared.Services.Codecs.Definitions;

/// <summary>
/// RFC 4733 telephone-event: DTMF carried as RTP events. Advertised in the SDP beside the voice
/// codecs but never used to encode or decode speech.
/// </summary>
public sealed class TelephoneEventCodec : ICodecDefinition
{
    public AudioCodecsEnum SipSorceryCodec => AudioCodecsEnum.Dynamic;
    /// <summary>No domain codec stands for telephone-event.</summary>
    public AudioCodec DomainCodec => (AudioCodec)(-1);
    public string Name => "telephone-event";
    public string DisplayName => "DTMF (RFC 4733)";
    public string Description => "Keypad digits as RTP events";
    public int DefaultPayloadType => 101;
    public int RtpClockRate => 8000;
    public int PcmSampleRate => 8000;
    public int Channels => 1;
    public int FrameDurationMs => 20;
    public string? FmtpParameters => "0-16";
    public bool IsAudio => false;

    public bool IsSupportedOnCurrentPlatform() => true;

    public AudioFormat ToAudioFormat() => BuildFormat(DefaultPayloadType, RtpClockRate);

    /// <summary>The telephone-event entry for one clock rate, events 0-16 (digits, *, #, A-D, flash).</summary>
    public static AudioFormat BuildFormat(int payloadType, int clockRate) =>
        new AudioFormat(payloadType, "telephone-event", clockRate, 1, "0-16");

    public ICodecSession CreateSession(ILogger? logger = null) =>
        throw new NotSupportedException("telephone-event carries no audio");
}
