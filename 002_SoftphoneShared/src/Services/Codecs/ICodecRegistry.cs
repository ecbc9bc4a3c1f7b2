using DataModels.Enums;
using SIPSorceryMedia.Abstractions;

namespace Softphone.Shared.Services.Codecs;

/// <summary>
/// Central catalogue of the codecs Beacon can negotiate.
/// </summary>
public interface ICodecRegistry
{
    /// <summary>Every catalogued codec, whether or not it's available on this platform.</summary>
    IReadOnlyList<ICodecDefinition> All { get; }

    /// <summary>Codecs usable on the current platform, in catalogue order (highest priority first).</summary>
    IReadOnlyList<ICodecDefinition> Available { get; }

    /// <summary>Resolves an SDP <c>a=rtpmap</c> format. Null if unknown or removed.</summary>
    ICodecDefinition? Resolve(AudioFormat format);

    /// <summary>Resolves a codec by its domain enum. Null if unknown or removed.</summary>
    ICodecDefinition? Resolve(AudioCodec codec);

    /// <summary>Resolves a codec by SDP name (case-insensitive).</summary>
    ICodecDefinition? ResolveByName(string sdpName);

    /// <summary>
    /// Returns the formats to put in an outbound SDP offer, honouring the account's
    /// preference order with the leftover catalogue appended as fallbacks so SIP answers
    /// that pick an unexpected codec still resolve.
    /// </summary>
    /// <param name="accountPreference">
    /// Codec preferences for the account, highest priority first. Pass
    /// <c>AccountCodecPreference.Default</c> when unset.
    /// </param>
    IReadOnlyList<AudioFormat> BuildOfferList(IEnumerable<AudioCodec> accountPreference);
}
