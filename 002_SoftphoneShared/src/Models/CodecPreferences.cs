using DataModels.Enums;

namespace Softphone.Shared.Models;

/// <summary>The codecs an account offers, in priority order.</summary>
public class CodecPreferences
{
    public List<AudioCodec> EnabledInOrder { get; set; } = new();

    public static CodecPreferences Default() => new()
    {
        EnabledInOrder = new List<AudioCodec> { AudioCodec.Opus, AudioCodec.G722, AudioCodec.G711u, AudioCodec.G711a }
    };
}
