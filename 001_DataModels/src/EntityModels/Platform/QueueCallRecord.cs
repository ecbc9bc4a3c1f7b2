namespace DataModels.EntityModels.Platform;

public class QueueCallRecord
{
    public Guid Id { get; set; }
    public virtual CallDetailRecord? CallDetailRecord { get; set; }
    public Guid CallDetailRecordId { get; set; }
    public Guid QueueId { get; set; }
    public DateTime EnterTimeUtc { get; set; }
    public Guid AssignedAgentCallingPointId { get; set; }
}
