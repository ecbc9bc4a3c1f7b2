namespace DataModels.EntityModels.Platform.CallingPoints;

/// <summary>
/// Grants a user access to a voicemail box.
/// </summary>
public class VoicemailUserAccess
{
    public Guid Id { get; set; }
}
