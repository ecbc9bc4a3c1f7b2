using DataModels.Enums;

namespace DataModels.EntityModels.Commercial;

/// <summary>
/// Voice product-type definition (FRD 12-006 §12.6.2). Structural fields only — the sellable
/// plan layers on via a service and its pricing, not here.
/// </summary>
public class VoiceServiceProductType : ServiceProductType
{
    /// <summary>
    /// Declared on each subclass rather than on the base, because the network-appliance type has no
    /// ServiceAssetType.
    /// </summary>
    public ServiceAssetType ServiceAssetType { get; set; }

    /// <summary>
    /// DID/mobile/both — the call-destination class (FRD 12-006 §12.6.2).
    /// </summary>
    public NumberType? NumberType { get; set; }

    /// <summary>
    /// Structural tie to a minutes allowance — null/absent for PAYG, SIP trunking, or anything
    /// not bundle-tied (FRD 12-006 §12.6.2).
    /// </summary>
    /// <remarks>
    /// Not enforced as a cross-type constraint — a PAYG/SIP product with this set is a
    /// configuration error, not a structural impossibility.
    /// </remarks>
    public Guid? CallBundleId { get; set; }

    /// <summary>
    /// Loaded only when the query includes it or lazy loading is on. Test CallBundleId, not this
    /// property, to see whether a bundle is set.
    /// </summary>
    public virtual CallBundle? CallBundle { get; set; }

    /// <summary>
    /// Whether this SKU is priced per channel rather than bundled into the plan. Null where
    /// not set.
    /// </summary>
    public bool? IsPerChannel { get; set; }

    /// <summary>
    /// The channel cap this SKU is offered up to (#2071). Null where the SKU has no published cap.
    /// </summary>
    public int? MaxChannels { get; set; }
}
