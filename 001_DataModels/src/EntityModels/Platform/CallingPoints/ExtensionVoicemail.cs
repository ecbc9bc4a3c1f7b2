namespace DataModels.EntityModels.Platform.CallingPoints;

public class ExtensionVoicemail : Voicemail
{
}
