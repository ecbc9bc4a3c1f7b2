namespace Softphone.Shared.Models.Sip
{
    /// <summary>
    /// RTP payload-type numbers understood by Beacon.
    /// </summary>
    /// <remarks>
    /// Enum member names correspond to SDP <c>a=rtpmap</c> codec names.
    /// </remarks>
    public enum RtpCodec
    {
        /// <summary>PCMU (G.711 μ-law) – 8 kHz, mandatory per RFC 3551.</summary>
        PCMU = 0,

        /// <summary>PCMA (G.711 A-law) – 8 kHz.</summary>
        PCMA = 8,

        /// <summary>G.722 wideband – 16 kHz.</summary>
        G722 = 9,

        /// <summary>G.729 – 8 kHz.</summary>
        G729 = 18,

        /// <summary>
        /// Opus.
        /// </summary>
        OPUS = 111,

        /// <summary>
        /// telephone-event (DTMF RFC 4733).
        /// </summary>
        TELEPHONE_EVENT = 101
    }
}
