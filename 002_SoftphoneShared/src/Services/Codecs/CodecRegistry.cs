/*
 * Keeps a fixed catalogue of built-in codec definitions and answers three kinds of question about
 * it: which definition matches a SIPSorcery format, a domain codec value or an SDP name, and which
 * formats an outgoing offer should list. Platform support is checked each time it is needed rather
 * than cached, so All and Available can differ. BuildOfferList resolves each account preference
 * through Resolve(AudioCodec). It then falls back to platform defaults when nothing survives.
 * Finally it appends DTMF entries whose clock rates follow the audio formats already chosen.
 */
using Microsoft.Extensions.Logging;
using SIPSorceryMedia.Abstractions;
using Softphone.Shared.Services.Codecs.Definitions;

namespace Softphone.Shared.Services.Codecs;

/// <inheritdoc/>
public sealed class CodecRegistry : ICodecRegistry
{
    private readonly ILogger<CodecRegistry>? _logger;
    /// <summary>
    /// Holds the built-ins in a fixed order, and every lookup returns the first match in that
    /// order.
    /// </summary>
    private readonly List<ICodecDefinition> _all;

    public CodecRegistry(ILogger<CodecRegistry>? logger = null)
    {
        _logger = logger;
        _all = BuiltIns().ToList();

        // Collects the names of unsupported codecs only to enrich the startup log line; the
        // available count is the total minus these.
        var filtered = _all.Where(c => !c.IsSupportedOnCurrentPlatform()).Select(c => c.Name).ToList();
        _logger?.LogInformation("[CODECS] Registry initialised — {Total} known, {Available} available on this platform{Excluded}",
            _all.Count, _all.Count - filtered.Count,
            filtered.Count > 0 ? " (excluded: " + string.Join(", ", filtered) + ")" : "");
    }

    // ---- Built-ins ----
    private static IEnumerable<ICodecDefinition> BuiltIns()
    {
        yield return new OpusCodec();
        yield return new G722Codec();
        yield return new PcmaCodec();
        yield return new PcmuCodec();
        yield return new TelephoneEventCodec();
    }

    public IReadOnlyList<ICodecDefinition> All => _all;
    /// <summary>
    /// Rebuilt on every access, so each caller gets a fresh list filtered by the current platform
    /// check.
    /// </summary>
    public IReadOnlyList<ICodecDefinition> Available =>
        _all.Where(c => c.IsSupportedOnCurrentPlatform()).ToList();

    public ICodecDefinition? Resolve(AudioFormat format)
    {
        // Fast path: by SIPSorcery enum. Skipped for Dynamic / pass-through formats
        // (which have no fixed enum slot) — those resolve by FormatName below.
        if (format.Codec != AudioCodecsEnum.Dynamic)
        {
            // If no definition claims this enum, control falls through to the name lookup instead
            // of returning null.
            var byEnum = _all.FirstOrDefault(c => c.SipSorceryCodec == format.Codec);
            if (byEnum != null) return byEnum;
        }

        // Fallback: by SDP name (handles Dynamic + any registry entries missing an enum mapping).
        if (!string.IsNullOrEmpty(format.FormatName))
        {
            // The comparison ignores case, so "g722" matches "G722"; a format with no enum match
            // and an empty name reaches the null below.
            return _all.FirstOrDefault(c =>
                string.Equals(c.Name, format.FormatName, StringComparison.OrdinalIgnoreCase));
        }

        return null;
    }

    /// <summary>
    /// Only audio definitions are considered for a domain codec value.
    /// </summary>
    public ICodecDefinition? Resolve(DataModels.Enums.AudioCodec codec) =>
        _all.FirstOrDefault(c => c.IsAudio && c.DomainCodec == codec);

    public ICodecDefinition? ResolveByName(string sdpName) =>
        _all.FirstOrDefault(c => string.Equals(c.Name, sdpName, StringComparison.OrdinalIgnoreCase));

    public IReadOnlyList<AudioFormat> BuildOfferList(IEnumerable<DataModels.Enums.AudioCodec> accountPreference)
    {
        var formats = new List<AudioFormat>();
        // Records the RTP clock rates of the chosen audio formats so AppendTelephoneEventEntries
        // knows which DTMF entries to add.
        var seenClockRates = new HashSet<int>();

        foreach (var pref in accountPreference)
        {
            var def = Resolve(pref);
            if (def == null)
            {
                _logger?.LogDebug("[CODECS] Skipping {Codec} — no definition registered", pref);
                continue;
            }
            if (!def.IsSupportedOnCurrentPlatform())
            {
                _logger?.LogDebug("[CODECS] Skipping {Codec} — not supported on this platform", pref);
                continue;
            }
            formats.Add(def.ToAudioFormat());
            seenClockRates.Add(def.RtpClockRate);
        }

        // Fallback to platform defaults if preference list was empty / nothing resolved
        if (formats.Count == 0)
        {
            _logger?.LogWarning("[CODECS] BuildOfferList: account preference produced 0 formats — falling back to platform defaults");
            // Covers both an empty preference list and one where every entry was unknown or
            // unsupported; the defaults come in registry order.
            foreach (var def in Available.Where(c => c.IsAudio))
            {
                formats.Add(def.ToAudioFormat());
                seenClockRates.Add(def.RtpClockRate);
            }
        }

        // Runs after all audio formats, so DTMF entries always sit at the end. Example: preference
        // [G722] adds G722, whose RTP clock is 8000, followed by telephone-event/8000 at payload
        // type 101.
        AppendTelephoneEventEntries(formats, seenClockRates);

        _logger?.LogInformation("[CODECS] Offer list: {Codecs}",
            string.Join(", ", formats.Select(f => $"{f.FormatName}/{f.RtpClockRate}@PT{f.FormatID}")));

        return formats;
    }

    /// <summary>
    /// Adds telephone-event/&lt;rate&gt; (RFC 4733) entries for each clock rate
    /// actually negotiated. Peers reject calls without matching DTMF entries
    /// since DTMF (RFC 2833/4733) is a separate RTP payload type.
    /// </summary>
    private static void AppendTelephoneEventEntries(List<AudioFormat> formats, HashSet<int> clockRates)
    {
        // Payload types 101 and 102 are fixed here; a clock rate other than 8000 or 48000 gets no
        // DTMF entry.
        if (clockRates.Contains(8000))
            formats.Add(TelephoneEventCodec.BuildFormat(101, 8000));
        if (clockRates.Contains(48000))
            formats.Add(TelephoneEventCodec.BuildFormat(102, 48000));
    }
}
