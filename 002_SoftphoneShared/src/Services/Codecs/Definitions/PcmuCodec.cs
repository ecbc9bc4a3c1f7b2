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

    public ICodecSession CreateSession(ILogger? logger = null) => new PcmuSession(this);

    /// <summary>One byte per 16-bit sample each way; G.711 keeps no state between packets.</summary>
    private sealed class PcmuSession : ICodecSession
    {
        public PcmuSession(ICodecDefinition definition) => Definition = definition;

        public ICodecDefinition Definition { get; }

        public byte[] Encode(byte[] pcm20msFrame)
        {
            var output = new byte[pcm20msFrame.Length / 2];
            for (var i = 0; i < output.Length; i++)
                output[i] = MuLawEncoder.LinearToMuLawSample(BitConverter.ToInt16(pcm20msFrame, i * 2));
            return output;
        }

        public byte[] Decode(byte[] rtpPayload)
        {
            var pcm = new byte[rtpPayload.Length * 2];
            for (var i = 0; i < rtpPayload.Length; i++)
                BitConverter.TryWriteBytes(pcm.AsSpan(i * 2), MuLawDecoder.MuLawToLinearSample(rtpPayload[i]));
            return pcm;
        }

        public void Dispose() { }
    }
}
