using System.ComponentModel.DataAnnotations.Schema;
using DataModels.Enums;

namespace DataModels.EntityModels.Commercial;

/// <summary>
/// Connectivity (FTTx) product-type definition (FRD 12-006 §12.6.2).
/// </summary>
/// <remarks>
/// Mirrors the <c>VoiceServiceProductType</c> (#2071) shape. <see cref="Technology" /> is a
/// concrete picklist, distinct from the free-text technology string on carrier products.
/// </remarks>
public class ConnectivityServiceProductType : ServiceProductType
{
    public ServiceAssetType ServiceAssetType { get; set; }

    public FttxTechnology Technology { get; set; }

    /// <summary>
    /// Optional ethernet bearer size; null where the product has none.
    /// </summary>
    public BearerSize? EthernetBearer { get; set; }

    /// <summary>
    /// Whole megabits per second. Null means no figure is stated, which is different from 0.
    /// </summary>
    public int? UpstreamMbps { get; set; }

    public int? DownstreamMbps { get; set; }

    public bool IncludesRouter { get; set; }

    /// <summary>
    /// Nullable, so "not stated" (null) stays distinct from zero addresses (0).
    /// </summary>
    public int? StaticIpAddresses { get; set; }

    /// <summary>
    /// Maps this connectivity product to carrier products (FRD 12-006 §12.6.2, #2078). See
    /// <see cref="ServiceProductCarrierMapping" />.
    /// </summary>
    public virtual ICollection<ServiceProductCarrierMapping> CarrierProductMappings { get; set; } =
        new List<ServiceProductCarrierMapping>();
}
