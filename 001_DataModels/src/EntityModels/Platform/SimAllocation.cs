using DataModels.Enums;
using DataModels.EntityModels.Commercial;
using DataModels.EntityModels.NetworkAppliances;
using DataModels.EntityModels.PhoneSystemRouting;
using DataModels.EntityModels.Platform.Acs;
using DataModels.EntityModels.Platform.CallingPoints;
using DataModels.EntityModels.Platform.Directories;
using DataModels.EntityModels.Platform.SystemModules;

namespace DataModels.EntityModels.Platform;

public class SimAllocation
{
    public Guid Id { get; set; }
    public virtual Sim? Sim { get; set; }
    public string AllocatedTo { get; set; } = string.Empty;
    public string AllocatedBy { get; set; } = string.Empty;
    public string HardwareProductType { get; set; } = string.Empty;
    public string DataProductType { get; set; } = string.Empty;
    public Guid SimId { get; set; }
    public Guid AllocatedToId { get; set; }
    public Guid DataProductTypeId { get; set; }
    public string PrimaryAllocation { get; set; } = string.Empty;
    public Guid AllocatedById { get; set; }
    public Guid HardwareProductTypeId { get; set; }
}
