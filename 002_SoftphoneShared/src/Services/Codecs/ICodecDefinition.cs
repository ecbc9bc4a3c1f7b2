using DataModels.Enums;
using Microsoft.Extensions.Logging;
using SIPSorceryMedia.Abstractions;

namespace Softphone.Shared.Services.Codecs;

/// <summary>
/// Describes a single audio codec the Softphone can negotiate and use.
/// </summary>
/// <remarks>
/// Definitions are traits/factories: <see cref="CreateSession"/> returns a codec
/// and its per-call state, so concurrent calls never share state.
/// </remarks>
public interface ICodecDefinition
{
    /// <summary>SIPSorcery codec bound to this definition. Must be unique in the registry.</summary>
    AudioCodecsEnum SipSorceryCodec { get; }

    /// <summary>
    /// Domain enum the rest of the app matches on.
    /// </summary>
    AudioCodec DomainCodec { get; }

    /// <summary>SDP <c>a=rtpmap</c> codec name, e.g. <c>"OPUS"</c>.</summary>
    string Name { get; }

    /// <summary>Human-friendly label for settings UIs.</summary>
    string DisplayName { get; }

    /// <summary>Short description for selection interfaces.</summary>
    string Description { get; }

    /// <summary>Fixed payload type for statically-assigned codecs; ignored (negotiated) for dynamic codecs.</summary>
    int DefaultPayloadType { get; }

    /// <summary>RTP clock rate in Hz (e.g. 8_000 for PCMU, 48_000 for Opus).</summary>
    int RtpClockRate { get; }

    /// <summary>PCM sample rate fed into the codec, in Hz.</summary>
    int PcmSampleRate { get; }

    /// <summary>PCM channel count (1 = mono).</summary>
    int Channels { get; }

    /// <summary>Frame duration in milliseconds (20 ms standard).</summary>
    int FrameDurationMs { get; }

    /// <summary>Additional SDP fmtp parameters, e.g. <c>"minptime=10;useinbandfec=1"</c>, or <c>null</c>.</summary>
    string? FmtpParameters { get; }

    /// <summary>False for non-audio fmtp-only entries (telephone-event).</summary>
    bool IsAudio { get; }

    /// <summary>
    /// True when the codec can be used on the current platform.
    /// </summary>
    bool IsSupportedOnCurrentPlatform();

    /// <summary>SDP short descriptor for SIPSorcery RTP offers.</summary>
    AudioFormat ToAudioFormat();

    /// <summary>Creates a codec with its own per-call state.</summary>
    ICodecSession CreateSession(ILogger? logger = null);
}
