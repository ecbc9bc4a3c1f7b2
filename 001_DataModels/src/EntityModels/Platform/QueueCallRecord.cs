namespace DataModels.EntityModels.Platform;

/// <summary>
/// A queued call as recorded for reporting.
/// </summary>
public class QueueCallRecord
{
    public Guid Id { get; set; }
    public virtual CallDetailRecord? CallDetailRecord { get; set; }
    public Guid CallDetailRecordId { get; set; }
    public Guid QueueId { get; set; }
    public DateTime EnterTimeUtc { get; set; }
    public Guid AssignedAgentCallingPointId { get; set; }
}
