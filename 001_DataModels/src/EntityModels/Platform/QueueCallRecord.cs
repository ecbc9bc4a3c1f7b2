using DataModels.Enums;
using DataModels.EntityModels.Commercial;
using DataModels.EntityModels.NetworkAppliances;
using DataModels.EntityModels.PhoneSystemRouting;
using DataModels.EntityModels.Platform.Acs;
using DataModels.EntityModels.Platform.CallingPoints;
using DataModels.EntityModels.Platform.Directories;
using DataModels.EntityModels.Platform.SystemModules;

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
