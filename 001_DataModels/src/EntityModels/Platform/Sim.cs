using DataModels.Enums;
using DataModels.EntityModels.Commercial;
using DataModels.EntityModels.NetworkAppliances;
using DataModels.EntityModels.PhoneSystemRouting;
using DataModels.EntityModels.Platform.Acs;
using DataModels.EntityModels.Platform.CallingPoints;
using DataModels.EntityModels.Platform.Directories;
using DataModels.EntityModels.Platform.SystemModules;

namespace DataModels.EntityModels.Platform;

public class Sim
{
    public Guid Id { get; set; }
    public virtual MobileCarrier? MobileCarrier { get; set; }
    public virtual SimSolution? SimSolution { get; set; }
    public string ICCID { get; set; } = string.Empty;
    public string IMSI { get; set; } = string.Empty;
    public Guid MobileCarrierId { get; set; }
    public string Status { get; set; } = string.Empty;
    public string Allocations { get; set; } = string.Empty;
    public virtual ICollection<IpAllocation> IpAllocations { get; set; } = new List<IpAllocation>();
    public Guid SimSolutionId { get; set; }
}
