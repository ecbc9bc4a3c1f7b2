using Microsoft.Extensions.Logging;
using NAudio.Codecs;
using SIPSorceryMedia.Abstractions;
using DataModels.Enums;

namespace Softphone.Shared.Services.Codecs.Definitions;

/// <summary>G.711 µ-law (PCMU, static payload type 0).</summary>
public sealed class PcmuCodec : ICodecDefinition
{
    public AudioCodecsEnum SipSorceryCodec => AudioCodecsEnum.PCMU;
    public AudioCodec DomainCodec => AudioCodec.G711u;
    public string Name => "PCMU";
    public string DisplayName => "G.711 µ-law";
    public string Description => "Narrowband 8 kHz · universal";
    public int DefaultPayloadType => 0;
    public int RtpClockRate => 8000;
    public int PcmSampleRate => 8000;
    public int Channels => 1;
    public int FrameDurationMs => 20;
    public string? FmtpParameters => null;
    public bool IsAudio => true;

    public bool IsSupportedOnCurrentPlatform() => true;

    public AudioFormat ToAudioFormat() => new AudioFormat(SDPWellKnownMediaFormatsEnum.PCMU);

    public ICodecSession CreateSession(ILogger? logger = null) =>
        new G711Session(this, MuLawEncoder.LinearToMuLawSample, MuLawDecoder.MuLawToLinearSample);
}
