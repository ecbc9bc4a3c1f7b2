namespace Softphone.Mobile.Core.Models.Call;

/// <summary>
/// A new voicemail the server announced for the user's mailbox (the payload of
/// <c>ISipService.NewVoicemail</c>).
/// </summary>
public class VoicemailMessage
{
}
