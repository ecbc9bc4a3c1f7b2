using DataModels.Enums;

namespace DataModels.EntityModels.Commercial;

/// <summary>
/// Network-appliance product-type definition (FRD 12-006 §12.6.2), with its own
/// <c>Product</c>/<c>BandMax</c> fields.
/// </summary>
/// <remarks>
/// Distinct from its siblings in that it carries its own fields (<see cref="Product" />,
/// <see cref="BandMax" />) rather than a <c>ServiceAssetType</c>.
/// </remarks>
public class NetworkApplianceServiceProductType : ServiceProductType
{
    /// <summary>
    /// Concrete <c>Product</c> picklist (FRD 12-006 §12.6.2).
    /// </summary>
    public NetworkApplianceProduct Product { get; set; }

    /// <summary>
    /// Concrete <c>BandMax</c> (FRD 12-006 §12.6.2) — the highest band this
    /// appliance can support.
    /// </summary>
    public int BandMax { get; set; }
}
