using DataModels.Enums;
using DataModels.EntityModels.Commercial;

namespace DataModels.EntityModels.Platform;

/// <summary>
/// Allocation of a SIM to an organisation; at most one primary, non-deleted allocation per SIM.
/// </summary>
public class SimAllocation
{
    public Guid Id { get; set; }
    public virtual Sim? Sim { get; set; }
    public virtual Organisation? AllocatedTo { get; set; }
    public virtual Organisation? AllocatedBy { get; set; }
    public virtual ServiceProductType? HardwareProductType { get; set; }
    public virtual ServiceProductType? DataProductType { get; set; }
    public Guid? SimId { get; set; }
    public Guid AllocatedToId { get; set; }
    public Guid DataProductTypeId { get; set; }
    public bool PrimaryAllocation { get; set; }
    public bool IsDeleted { get; set; }
    public Guid AllocatedById { get; set; }
    public Guid HardwareProductTypeId { get; set; }
}
