/*
 * Holds a SIM's ICCID and IMSI, its required carrier and solution keys and its status, along with
 * the allocation and IP allocation rows that point at it.
 */
using DataModels.Enums;

namespace DataModels.EntityModels.Platform;

/// <summary>
/// A SIM card: identifiers, carrier, solution and where it is allocated.
/// </summary>
public class Sim
{
    public Guid Id { get; set; }
    public virtual MobileCarrier? MobileCarrier { get; set; }
    public virtual SimSolution? SimSolution { get; set; }
    public string ICCID { get; set; } = string.Empty;
    public string IMSI { get; set; } = string.Empty;
    public Guid MobileCarrierId { get; set; }
    public SimStatus Status { get; set; }
    /// <summary>
    /// Can hold several rows, so PrimaryAllocation and IsDeleted on each SimAllocation are what
    /// pick out the live one.
    /// </summary>
    public virtual ICollection<SimAllocation> Allocations { get; set; } = new List<SimAllocation>();
    public virtual ICollection<IpAllocation> IpAllocations { get; set; } = new List<IpAllocation>();
    public Guid SimSolutionId { get; set; }
}
