using DataModels.Enums;
using DataModels.EntityModels.Commercial;
using DataModels.EntityModels.NetworkAppliances;
using DataModels.EntityModels.PhoneSystemRouting;
using DataModels.EntityModels.Platform.Acs;
using DataModels.EntityModels.Platform.CallingPoints;
using DataModels.EntityModels.Platform.Directories;
using DataModels.EntityModels.Platform.SystemModules;

namespace DataModels.EntityModels.Platform;

public class SupervisorAlert
{
    public Guid Id { get; set; }
    public virtual SupervisorDevice? SupervisorDevice { get; set; }
    public string AcknowledgedByUser { get; set; } = string.Empty;
    public Guid SupervisorDeviceId { get; set; }
    public DateTime CreatedAtUtc { get; set; }
    public bool IsActive { get; set; }
    public Guid AcknowledgedByUserId { get; set; }
}
