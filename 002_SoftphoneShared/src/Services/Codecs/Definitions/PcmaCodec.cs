using Microsoft.Extensions.Logging;
using NAudio.Codecs;
using SIPSorceryMedia.Abstractions;
using DataModels.Enums;

namespace Softphone.Shared.Services.Codecs.Definitions;

/// <summary>G.711 A-law (PCMA, static payload type 8).</summary>
public sealed class PcmaCodec : ICodecDefinition
{
    public AudioCodecsEnum SipSorceryCodec => AudioCodecsEnum.PCMA;
    public AudioCodec DomainCodec => AudioCodec.G711a;
    public string Name => "PCMA";
    public string DisplayName => "G.711 A-law";
    public string Description => "Narrowband 8 kHz · European networks";
    public int DefaultPayloadType => 8;
    public int RtpClockRate => 8000;
    public int PcmSampleRate => 8000;
    public int Channels => 1;
    public int FrameDurationMs => 20;
    public string? FmtpParameters => null;
    public bool IsAudio => true;

    public bool IsSupportedOnCurrentPlatform() => true;

    public AudioFormat ToAudioFormat() => new AudioFormat(SDPWellKnownMediaFormatsEnum.PCMA);

    public ICodecSession CreateSession(ILogger? logger = null) =>
        new G711Session(this, ALawEncoder.LinearToALawSample, ALawDecoder.ALawToLinearSample);
}
