namespace DataModels.EntityModels.Platform;

/// <summary>
/// A call or voicemail recording and who opened it.
/// </summary>
public class Recording
{
    public Guid Id { get; set; }
    public Guid? PhoneSystemId { get; set; }
    public DateTime RecordedAtUtc { get; set; }
    public Guid CallId { get; set; }
    public Guid VoicemailItemId { get; set; }
    public virtual CallTranscript? CallTranscript { get; set; }
    public virtual ICollection<RecordingAccessLog> AccessLogs { get; set; } = new List<RecordingAccessLog>();
}
