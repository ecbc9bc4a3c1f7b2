using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using DataModels.EntityModels.Platform;

namespace DataModels.EntityModels.Commercial;

/// <summary>
/// Config-time default rate for a purchasable thing — a service (telco/connectivity,
/// voice, contact-centre, app-insights tiers, etc). Keyed only by <see cref="ServiceId" /> and
/// <see cref="OrganisationId" />; there is no subscription concept on this row.
/// </summary>
/// <remarks>
/// Pricing is split so each component is a column of its own. The
/// <see cref="MonthlyRecurringCharge" /> is the per-service price; a non-recurring one-off rate
/// (a one-off install price) is deliberately NOT modelled here.
/// </remarks>
public class ServicePricing
{
    public Guid Id { get; set; }

    /// <summary>
    /// With OrganisationId, this is the only lookup key for the rate. No subscription or
    /// product-type id narrows it further.
    /// </summary>
    public Guid ServiceId { get; set; }

    [ForeignKey(nameof(ServiceId))]
    public virtual Service? Service { get; set; }

    /// <summary>
    /// The organisation whose customers this rate applies to — the org the resolution cascade
    /// matches against.
    /// </summary>
    public Guid OrganisationId { get; set; }

    [ForeignKey(nameof(OrganisationId))]
    public virtual Organisation? Organisation { get; set; }

    /// <summary>
    /// The recurring monthly amount — the per-service price. Flat decimal, not a separate
    /// Services/Licenses split. A non-recurring one-off rate (a one-off install price, #1983) is
    /// intentionally NOT a column here: this config default is the recurring rate only.
    /// </summary>
    [Column(TypeName = "decimal(18,2)")]
    public decimal MonthlyRecurringCharge { get; set; }

    /// <summary>
    /// The optional per-unit rate (#2058), for services priced by quantity rather than a flat
    /// monthly figure.
    /// </summary>
    [Column(TypeName = "decimal(18,4)")]
    public decimal? UnitPrice { get; set; }

    /// <summary>
    /// The wholesale cost the carrier charges the reseller for this service (FRD 12-006 §12.6.2,
    /// #1992), held beside the reseller's <see cref="MonthlyRecurringCharge" /> for the same service
    /// to allow carrier-cost-vs-customer-charge margin analysis.
    /// </summary>
    [Column(TypeName = "decimal(18,2)")]
    public decimal? CarrierCost { get; set; }

    /// <summary>
    /// Free-text, optional agreed/contract reference for this rate.
    /// </summary>
    [MaxLength(200)]
    public string? Reference { get; set; }

    /// <summary>
    /// Free text capped at 2000 characters, ten times the Reference limit.
    /// </summary>
    [MaxLength(2000)]
    public string? Notes { get; set; }

    /// <summary>
    /// Null until the row is edited, so a row that was never changed has no modification time. Use
    /// CreatedAtUtc for its age.
    /// </summary>
    public DateTime? ModifiedAtUtc { get; set; }

    /// <summary>
    /// A string, matching the string user keys of ASP.NET Core Identity. It has no navigation, so
    /// no foreign key is declared here.
    /// </summary>
    public string? CreatedByUserId { get; set; }

    /// <summary>
    /// Stamped when the object is constructed, not when it is saved. A loaded row keeps its stored
    /// value.
    /// </summary>
    public DateTime CreatedAtUtc { get; set; } = DateTime.UtcNow;
}
