using DataModels.Enums;
namespace Softphone.Mobile.Core.ViewModels.Settings;

/// <summary>
/// One row in the audio-codec editor: a codec, its display name,
/// and flags for whether it is supported and selected.
/// </summary>
public class AudioCodecOption
{
    /// <summary>
    /// Codec, IsSupported, IsSelected and Name are set independently; nothing here keeps them
    /// consistent.
    /// </summary>
    public AudioCodec Codec { get; set; }

    public bool IsSupported { get; set; }

    public bool IsSelected { get; set; }

    /// <summary>
    /// Starts empty so a binding never reads null before a name is assigned.
    /// </summary>
    public string Name { get; set; } = string.Empty;
}
