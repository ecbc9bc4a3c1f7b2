using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using DataModels.Enums;

namespace DataModels.EntityModels.Commercial;

/// <summary>
/// Product-type definitions for the commercial catalogue (FRD 12-006 §12.6.2) —
/// one concrete subclass per <see cref="ProductArea" /> (Voice, Connectivity, Hosting, Sim,
/// NetworkAppliance).
/// </summary>
/// <remarks>
/// Structural fields like voice <c>CallBundleId</c> or Sim <c>NetworkCoverageProfileId</c> live on
/// the relevant subclass rather than the base. Soft-delete (<see cref="IsDeleted" />) mirrors the
/// platform lifecycle pattern.
/// </remarks>
public abstract class ServiceProductType
{
    public Guid Id { get; set; }

    /// <summary>
    /// Required and at most 100 characters. The annotations also shape the column when EF Core
    /// builds the model.
    /// </summary>
    [Required]
    [StringLength(100)]
    public string Sku { get; set; } = null!;

    /// <summary>
    /// Nullable, unlike the owner of PriceBook, so a product type may belong to no organisation.
    /// </summary>
    public Guid? OrganisationId { get; set; }

    public virtual Organisation? Organisation { get; set; }

    [Required]
    [StringLength(200)]
    public string Name { get; set; } = null!;

    [StringLength(1000)]
    public string? Description { get; set; }

    /// <summary>
    /// Neither the base class nor the subclasses set this, so it starts at the enum's zero value.
    /// Keep it in step with the concrete subclass.
    /// </summary>
    public ProductArea ProductArea { get; set; }

    /// <summary>
    /// Separate from IsDeleted, so code that lists usable types must check both flags.
    /// </summary>
    public bool IsActive { get; set; } = true;

    public DateTime CreatedAtUtc { get; set; } = DateTime.UtcNow;

    public DateTime? ModifiedAtUtc { get; set; }

    public string? CreatedByUserId { get; set; }

    /// <summary>
    /// This is a soft delete: set IsDeleted and DeletedAtUtc together. The row stays, so price-book
    /// entries and child products keep their references.
    /// </summary>
    public bool IsDeleted { get; set; }

    public DateTime? DeletedAtUtc { get; set; }

    /// <summary>
    /// When non-null, this <see cref="ServiceProductType" /> is a child/branch product
    /// hanging off the parent it references (FRD 12-006 §12.6.2). A top-level product keeps this
    /// null; a child product (#2054, #2132, #2056) sets it to that parent's <see cref="Id" />.
    /// </summary>
    public Guid? ParentServiceProductTypeId { get; set; }

    /// <summary>
    /// This is a self-reference, and nothing here limits how deep children may nest.
    /// </summary>
    public virtual ServiceProductType? ParentServiceProductType { get; set; }

    /// <summary>
    /// The product types listing this as their <see cref="ParentServiceProductTypeId" />.
    /// </summary>
    public virtual ICollection<ServiceProductType> ChildServiceProductTypes { get; set; } =
        new List<ServiceProductType>();

    /// <inheritdoc cref="ServiceProductType.ParentServiceProductTypeId" />
    public bool IsChildProduct => ParentServiceProductTypeId != null;

    /// <summary>
    /// The price-book entries priced against this product type.
    /// </summary>
    public virtual ICollection<PriceBookEntry> PriceBookEntries { get; set; } =
        new List<PriceBookEntry>();

    /// <summary>
    /// The add-on availability rows that refer to this product type.
    /// </summary>
    public virtual ICollection<AddonAvailability> AddonAvailabilities { get; set; } =
        new List<AddonAvailability>();
}
