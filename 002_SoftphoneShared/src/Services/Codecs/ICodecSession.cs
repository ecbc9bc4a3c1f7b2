using Microsoft.Extensions.Logging;

namespace Softphone.Shared.Services.Codecs;

/// <summary>
/// Per-call codec instance. Holds whatever per-stream state the underlying
/// codec needs (Opus single instance, G722 encode+decode state, etc.).
/// </summary>
public interface ICodecSession : IDisposable
{
    /// <summary>
    /// Per-call state lives in the session, so each call or stream must use its own instance.
    /// </summary>
    ICodecDefinition Definition { get; }

    /// <summary>Encode one 20 ms PCM frame; returns encoded bytes (caller wraps RTP).</summary>
    byte[] Encode(byte[] pcm20msFrame);

    /// <summary>Decode one RTP payload; returns 20 ms PCM frame.</summary>
    byte[] Decode(byte[] rtpPayload);

    /// <summary>
    /// Decode one RTP payload, with the RTP sequence number available so the session can
    /// detect reorder / loss and run Opus packet-loss concealment. The default implementation
    /// drops the sequence number and defers to <see cref="Decode(byte[])"/> so existing
    /// codec adapters compile unchanged.
    /// </summary>
    byte[] Decode(byte[] rtpPayload, ushort seqnum) => Decode(rtpPayload);

    /// <summary>
    /// Drop any cross-packet decoder state. Pass-through adapters (G.711 µ-law / A-law,
    /// raw G.722) must call this when a new RTP stream begins, otherwise leftover bits
    /// from the previous stream leak into the first packet of the new one — clicks at
    /// stream start, and listener-only audio when the same session is reused across
    /// calls (hold/resume, transfer, re-invite).
    /// </summary>
    void ResetStreamState() { }
}
