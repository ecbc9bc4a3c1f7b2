namespace DataModels.EntityModels.Platform;

public class VoicemailItem
{
    public Guid Id { get; set; }
    public Guid? VoicemailId { get; set; }
    public DateTime RecordedAt { get; set; }
    public Guid RecordingId { get; set; }
    public Guid CallId { get; set; }
}
