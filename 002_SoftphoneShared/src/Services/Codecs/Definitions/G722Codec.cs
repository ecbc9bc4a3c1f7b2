/*
 * Describes G.722 for negotiation and supplies per-call sessions that run NAudio's G.722 encoder
 * and decoder at 64 kbps. The definition advertises an 8000 Hz RTP clock for SDP, while the PCM
 * fed to and returned by a session is at 16 kHz. Each session keeps its own encoder and decoder
 * state, and that state persists from one frame to the next. Both Encode and Decode treat byte
 * arrays as 16-bit samples in platform byte order. On failure they log and return an empty array
 * instead of throwing.
 */
using Microsoft.Extensions.Logging;
using NAudio.Codecs;
using SIPSorceryMedia.Abstractions;
using DataModels.Enums;

namespace Softphone.Shared.Services.Codecs.Definitions;

public sealed class G722Codec : ICodecDefinition
{
    public AudioCodecsEnum SipSorceryCodec => AudioCodecsEnum.G722;
    public AudioCodec DomainCodec => AudioCodec.G722;
    public string Name => "G722";
    public string DisplayName => "G.722";
    public string Description => "Wideband 16 kHz · HD voice";
    public int DefaultPayloadType => 9;
    public int RtpClockRate => 8000;          // SIP rule: G722 still advertised as 8000
    public int PcmSampleRate => 16000;        // True codec rate
    public int Channels => 1;
    public int FrameDurationMs => 20;
    public string? FmtpParameters => null;
    public bool IsAudio => true;

    public bool IsSupportedOnCurrentPlatform() => true;

    public AudioFormat ToAudioFormat() => new AudioFormat(SDPWellKnownMediaFormatsEnum.G722);

    public ICodecSession CreateSession(ILogger? logger = null)
        => new G722Session(this, logger);

    private sealed class G722Session : ICodecSession
    {
        // G.722 mode A: 64 kbps, 320 input samples → 160 bytes out.
        private const int G722Bitrate = 64_000;
        /// <summary>
        /// 320 samples is 20 ms at 16 kHz; at 64 kbps that is 1280 bits, which gives the 160
        /// encoded bytes.
        /// </summary>
        private const int SamplesPerFrame = 320;
        private const int EncodedBytesPerFrame = 160;

        public ICodecDefinition Definition { get; }
        private readonly ILogger? _logger;
        private readonly NAudio.Codecs.G722Codec _codec = new();
        /// <summary>
        /// Encoder and decoder state persists between calls, so frames must be passed in stream
        /// order.
        /// </summary>
        private readonly G722CodecState _encState = new(G722Bitrate, G722Flags.None);
        private readonly G722CodecState _decState = new(G722Bitrate, G722Flags.None);

        public G722Session(ICodecDefinition def, ILogger? logger)
        {
            Definition = def;
            _logger = logger;
        }

        public byte[] Encode(byte[] pcm20msFrame)
        {
            try
            {
                // A 20 ms frame is 640 bytes; the byte count must be even, because an odd count
                // makes BlockCopy throw and the catch below returns an empty array.
                var shorts = new short[pcm20msFrame.Length / 2];
                Buffer.BlockCopy(pcm20msFrame, 0, shorts, 0, pcm20msFrame.Length);
                var output = new byte[EncodedBytesPerFrame];
                var encoded = _codec.Encode(_encState, output, shorts, shorts.Length);
                if (encoded <= 0)
                {
                    _logger?.LogWarning("[G722] Encode produced zero bytes (input {Samples} samples)", shorts.Length);
                    return Array.Empty<byte>();
                }
                // A full-size frame is returned without copying; shorter output is trimmed so the
                // caller does not send trailing unused bytes.
                if (encoded == EncodedBytesPerFrame) return output;
                var trimmed = new byte[encoded];
                Array.Copy(output, trimmed, encoded);
                return trimmed;
            }
            catch (Exception ex)
            {
                _logger?.LogError(ex, "[G722] Encode threw");
                return Array.Empty<byte>();
            }
        }

        public byte[] Decode(byte[] rtpPayload)
        {
            try
            {
                // SIPSorcery passes the unwrapped payload (no RTP header) here.
                // NAudio.G722Codec.Decode expects the same.
                var output = new short[rtpPayload.Length * 2];  // upper bound
                // At 64 kbps each payload byte decodes to two samples, so 160 bytes yield up to
                // 320 samples, which is 640 PCM bytes.
                var samples = _codec.Decode(_decState, output, rtpPayload, rtpPayload.Length);
                // A zero sample count returns an empty array, just as an exception does, so
                // callers never receive a partial buffer.
                if (samples <= 0) return Array.Empty<byte>();
                var pcm = new byte[samples * 2];
                Buffer.BlockCopy(output, 0, pcm, 0, pcm.Length);
                return pcm;
            }
            catch (Exception ex)
            {
                _logger?.LogError(ex, "[G722] Decode threw");
                return Array.Empty<byte>();
            }
        }

        public void Dispose() { /* no native resources */ }
    }
}
