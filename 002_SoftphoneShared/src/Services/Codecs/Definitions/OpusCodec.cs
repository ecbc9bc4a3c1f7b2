/*
 * Describes Opus to the codec layer and creates one session per use, each holding its own
 * Concentus encoder and decoder. Encode turns a 20 ms mono 48 kHz PCM frame into one packet.
 * Decode accepts packets of up to 120 ms and returns little-endian 16-bit PCM. Both catch
 * exceptions and return an empty array instead, so a failing packet yields silence rather than an
 * error.
 */
using Concentus;
using Concentus.Enums;
using Microsoft.Extensions.Logging;
using SIPSorceryMedia.Abstractions;
using DataModels.Enums;

namespace Softphone.Shared.Services.Codecs.Definitions;

/// <summary>Opus (RFC 7587) on a dynamic payload type, mono speech at 48 kHz through Concentus.</summary>
public sealed class OpusCodec : ICodecDefinition
{
    public AudioCodecsEnum SipSorceryCodec => AudioCodecsEnum.OPUS;
    public AudioCodec DomainCodec => AudioCodec.Opus;
    public string Name => "OPUS";
    public string DisplayName => "Opus";
    public string Description => "Wideband up to 48 kHz · best quality";
    public int DefaultPayloadType => 111;
    public int RtpClockRate => 48000;         // RFC 7587: always 48000/2 in the SDP
    public int PcmSampleRate => 48000;
    public int Channels => 1;
    public int FrameDurationMs => 20;
    public string? FmtpParameters => "minptime=10;useinbandfec=1";
    public bool IsAudio => true;

    public bool IsSupportedOnCurrentPlatform() => true;

    /// <summary>
    /// The SDP format always advertises 2 channels, as RFC 7587 requires, while the sessions code
    /// mono (Channels is 1).
    /// </summary>
    public AudioFormat ToAudioFormat() =>
        new AudioFormat(AudioCodecsEnum.OPUS, DefaultPayloadType, RtpClockRate, 2, FmtpParameters);

    public ICodecSession CreateSession(ILogger? logger = null) => new OpusSession(this, logger);

    private sealed class OpusSession : ICodecSession
    {
        private const int SamplesPerFrame = 960;      // 20 ms at 48 kHz
        /// <summary>
        /// The largest single Opus frame RFC 6716 allows, used as the size of the encode buffer.
        /// </summary>
        private const int MaxPacketBytes = 1275;

        private readonly ILogger? _logger;
        private readonly IOpusEncoder _encoder;
        private readonly IOpusDecoder _decoder;

        public OpusSession(ICodecDefinition definition, ILogger? logger)
        {
            Definition = definition;
            _logger = logger;
            // VOIP mode tunes the encoder for speech rather than music.
            _encoder = OpusCodecFactory.CreateEncoder(48000, 1, OpusApplication.OPUS_APPLICATION_VOIP);
            _decoder = OpusCodecFactory.CreateDecoder(48000, 1);
        }

        public ICodecDefinition Definition { get; }

        public byte[] Encode(byte[] pcm20msFrame)
        {
            try
            {
                var samples = new short[SamplesPerFrame];
                // Short input is padded with silence and long input is truncated, e.g. 1000 bytes
                // fill 500 of the 960 samples.
                Buffer.BlockCopy(pcm20msFrame, 0, samples, 0, Math.Min(pcm20msFrame.Length, samples.Length * 2));
                var output = new byte[MaxPacketBytes];
                // Encode returns the byte count actually written; the copy below trims the buffer
                // to that length.
                var length = _encoder.Encode(samples, SamplesPerFrame, output, output.Length);
                return output.AsSpan(0, length).ToArray();
            }
            catch (Exception ex)
            {
                _logger?.LogError(ex, "[OPUS] Encode threw");
                return Array.Empty<byte>();
            }
        }

        public byte[] Decode(byte[] rtpPayload)
        {
            try
            {
                // 5760 samples, the 120 ms maximum length of an Opus packet.
                var samples = new short[SamplesPerFrame * 6];   // up to 120 ms in one packet
                // False decodes the packet itself rather than recovering the previous one from
                // in-band FEC.
                var count = _decoder.Decode(rtpPayload, samples, samples.Length, false);
                // The count is samples per channel; in mono each sample is 2 bytes of PCM.
                if (count <= 0) return Array.Empty<byte>();
                var pcm = new byte[count * 2];
                Buffer.BlockCopy(samples, 0, pcm, 0, pcm.Length);
                return pcm;
            }
            catch (Exception ex)
            {
                _logger?.LogError(ex, "[OPUS] Decode threw");
                return Array.Empty<byte>();
            }
        }

        public void Dispose() => _encoder.Dispose();
    }
}
