using DataModels.EntityModels.Commercial;

namespace DataModels.EntityModels.Platform;

/// <summary>
/// A billable service an organisation holds (TPT: each kind has its own table). The billing
/// members give the line title and the keys that group services on an invoice.
/// </summary>
public abstract class Service
{
    public Guid Id { get; set; }

    /// <summary>
    /// Customer-facing reference of the service.
    /// </summary>
    public string Reference { get; set; } = string.Empty;

    public Guid OrganisationId { get; set; }
    public virtual Organisation Organisation { get; set; } = null!;

    public Guid? ServiceProductTypeId { get; set; }
    public virtual ServiceProductType? ServiceProductType { get; set; }

    public decimal SetupFee { get; set; }
    public decimal RecurringCharge { get; set; }

    public virtual ICollection<ServiceAddon> ServiceAddons { get; set; } = new List<ServiceAddon>();

    /// <summary>
    /// Whether the first month is charged pro rata.
    /// </summary>
    public virtual bool ProRateFirstMonth => true;

    public virtual string GetBillingDescription() => Reference;

    public virtual string GetAggregationReference() => GetType().Name.ToLowerInvariant();

    public virtual string GetAggregationReference(DateTime periodStart) => GetAggregationReference();

    public virtual string GetAggregationDescription() => GetType().Name;

    public virtual bool ValidateServiceProductType() => ServiceProductTypeId.HasValue;
    public virtual ICollection<IpAllocation> IpAllocations { get; set; } = new List<IpAllocation>();
}
