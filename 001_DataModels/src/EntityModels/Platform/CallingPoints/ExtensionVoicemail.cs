namespace DataModels.EntityModels.Platform.CallingPoints;

/// <summary>
/// The voicemail box of one extension or single line.
/// </summary>
public class ExtensionVoicemail : Voicemail
{
}
