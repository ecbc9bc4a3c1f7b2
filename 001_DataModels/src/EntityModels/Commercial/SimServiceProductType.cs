using DataModels.EntityModels.Platform;
using DataModels.Enums;

namespace DataModels.EntityModels.Commercial;

/// <summary>
/// Sim product-type definition (FRD 12-006 §12.6.2).
/// </summary>
/// <remarks>
/// Mirrors the <c>VoiceServiceProductType</c> (#2071) shape. <c>Sku</c>, <c>Name</c>,
/// <c>OrganisationId</c>, and <c>IsActive</c> live on the <see cref="ServiceProductType" /> base;
/// the data allowance is <see cref="InclusiveMonthlyDataMB" />.
/// </remarks>
public class SimServiceProductType : ServiceProductType
{
    public ServiceAssetType ServiceAssetType { get; set; }

    /// <summary>
    /// Concrete <c>Category</c> picklist (FRD 12-006 §12.6.2).
    /// </summary>
    public SimProductCategory Category { get; set; }

    /// <summary>
    /// Nullable, unlike Category, so the form factor may be left unset.
    /// </summary>
    public SimType? FormFactor { get; set; }

    /// <summary>
    /// Whole megabytes. It is not nullable, so a product with no allowance stores 0 rather than
    /// null.
    /// </summary>
    public int InclusiveMonthlyDataMB { get; set; }

    /// <summary>
    /// Optional structural tie to the <see cref="SimNetworkCoverageProfile" /> governing this
    /// product's network (FRD 12-006 §12.6.2).
    /// </summary>
    public Guid? NetworkCoverageProfileId { get; set; }

    public virtual SimNetworkCoverageProfile? NetworkCoverageProfile { get; set; }
}
