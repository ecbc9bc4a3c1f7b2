namespace DataModels.EntityModels.Platform;

/// <summary>
/// One access to a recording.
/// </summary>
public class RecordingAccessLog
{
    public Guid Id { get; set; }
    public virtual Recording? Recording { get; set; }
    public string? AccessedByUserId { get; set; }
    public Guid RecordingId { get; set; }
}
