namespace DataModels.ApiModels.SoftPhone;

/// <summary>
/// Voicemail format
/// </summary>
public enum VoicemailFormat
{
    /// <summary>WAV format</summary>
    Wav = 0,
    /// <summary>MP3 format</summary>
    Mp3 = 1,
    /// <summary>OGG format</summary>
    Ogg = 2,
    /// <summary>FLAC format</summary>
    Flac = 3

}
