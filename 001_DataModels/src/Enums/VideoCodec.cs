namespace DataModels.Enums;

/// <summary>
/// Acceptable video codecs for WebRTC clients.
/// </summary>
public enum VideoCodec
{
    /// <summary>
    /// No explicit values, so H264 is 0 and the default. Reordering changes stored numbers.
    /// </summary>
    H264,
    H265,
    Vp8,
    Vp9
}
