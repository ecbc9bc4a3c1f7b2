namespace DataModels.EntityModels.Platform.CallingPoints;

/// <summary>
/// A voicemail box shared by several users.
/// </summary>
public class SharedVoicemail : Voicemail
{
}
