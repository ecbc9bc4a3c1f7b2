namespace DataModels.EntityModels.Platform.CallingPoints;

public class VoicemailUserAccess
{
    public Guid Id { get; set; }
}
