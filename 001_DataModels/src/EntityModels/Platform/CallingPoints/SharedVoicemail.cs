namespace DataModels.EntityModels.Platform.CallingPoints;

public class SharedVoicemail : Voicemail
{
}
