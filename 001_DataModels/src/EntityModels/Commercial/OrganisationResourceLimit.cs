/*
 * Tracks one organisation's allocation of one service product type, with the unallocated remainder
 * computed rather than stored.
 */
using DataModels.EntityModels.Commercial;
using System;

namespace DataModels.EntityModels.Commercial;

public class OrganisationResourceLimit
{
    public Guid Id { get; set; }

    public Guid OrganisationId { get; set; }
    public virtual Organisation? Organisation { get; set; }

    public Guid ServiceProductTypeId { get; set; }
    public virtual ServiceProductType? ServiceProductType { get; set; }

    public int UpstreamAllocation { get; set; }
    public int CurrentUsage { get; set; }
    public int DownstreamAllocations { get; set; }

    /// <summary>
    /// Has no setter, so EF does not map it and it is recomputed on each read. For example, 10
    /// upstream, 3 used and 4 downstream gives 3, while 10, 8 and 4 gives -2.
    /// </summary>
    public int Available => UpstreamAllocation - CurrentUsage - DownstreamAllocations;

    public bool IsActive { get; set; } = true;

    public DateTime CreatedAt { get; set; } = DateTime.UtcNow;
}
