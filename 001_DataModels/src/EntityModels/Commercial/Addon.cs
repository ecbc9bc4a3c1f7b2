/*
 * Abstract base for addon offerings, stored with subtypes such as HardwareAddon,
 * ManagedRouterAddon, IpAddon and SimpleAddon. An addon is offered for service product types
 * through AddonAvailability rows and may belong to an AddonGroup for grouped selection. Pricing
 * hangs off PriceBookEntries.
 */
using DataModels.Enums;

using System.ComponentModel.DataAnnotations;

namespace DataModels.EntityModels.Commercial;

/// <summary>
/// Abstract base representing an addon offering.
/// </summary>
public abstract class Addon
{
    public Guid Id { get; set; }

    [Required]
    [StringLength(100)]
    public string Sku { get; set; }

    /// <summary>
    /// Nullable, so an addon need not belong to any organisation.
    /// </summary>
    public Guid? OrganisationId { get; set; }
    public virtual Organisation Organisation { get; set; }

    [Required]
    [StringLength(200)]
    public string Name { get; set; }

    [StringLength(1000)]
    public string Description { get; set; }

    public AddonCategory Category { get; set; } = AddonCategory.ConfigurationAddon;
    public ProductArea ProductArea { get; set; }
    public ServiceAssetType? ServiceAssetType { get; set; }

    public Guid? ServiceProductTypeId { get; set; }

    /// <summary>
    /// Names ServiceProductTypeId as the key for this navigation, so the nullable Guid and the
    /// navigation stay one relationship.
    /// </summary>
    [System.ComponentModel.DataAnnotations.Schema.ForeignKey("ServiceProductTypeId")]
    public virtual ServiceProductType ServiceProductType { get; set; }
    
    public Guid? AddonGroupId { get; set; }
    public virtual AddonGroup AddonGroup { get; set; }

    public bool IsActive { get; set; } = true;
    public bool IsBundleable { get; set; } = false;
    
    /// <summary>
    /// Kept as raw JSON text with no length limit and is not parsed by this class.
    /// </summary>
    [System.ComponentModel.DataAnnotations.Schema.Column(TypeName = "nvarchar(max)")]
    public string? BundleConfigurationJson { get; set; }

    public DateTime CreatedAtUtc { get; set; } = DateTime.UtcNow;
    public DateTime? ModifiedAtUtc { get; set; }
    public string? CreatedByUserId { get; set; }

    /// <summary>
    /// Soft-delete flag. Setting it does not fill DeletedAtUtc, so callers set both together.
    /// </summary>
    public bool IsDeleted { get; set; } = false;
    public DateTime? DeletedAtUtc { get; set; }

    public virtual ICollection<PriceBookEntry> PriceBookEntries { get; set; } = [];
    public virtual ICollection<AddonAvailability> AddonAvailabilities { get; set; } = [];
}
