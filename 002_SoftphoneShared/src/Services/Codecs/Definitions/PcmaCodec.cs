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

    public ICodecSession CreateSession(ILogger? logger = null) => new PcmaSession(this);

    /// <summary>One byte per 16-bit sample each way; G.711 keeps no state between packets.</summary>
    private sealed class PcmaSession : ICodecSession
    {
        public PcmaSession(ICodecDefinition definition) => Definition = definition;

        public ICodecDefinition Definition { get; }

        public byte[] Encode(byte[] pcm20msFrame)
        {
            var output = new byte[pcm20msFrame.Length / 2];
            for (var i = 0; i < output.Length; i++)
                output[i] = ALawEncoder.LinearToALawSample(BitConverter.ToInt16(pcm20msFrame, i * 2));
            return output;
        }

        public byte[] Decode(byte[] rtpPayload)
        {
            var pcm = new byte[rtpPayload.Length * 2];
            for (var i = 0; i < rtpPayload.Length; i++)
                BitConverter.TryWriteBytes(pcm.AsSpan(i * 2), ALawDecoder.ALawToLinearSample(rtpPayload[i]));
            return pcm;
        }

        public void Dispose() { }
    }
}
