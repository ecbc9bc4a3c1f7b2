using DataModels.Enums;

namespace DataModels.EntityModels.Commercial;

/// <summary>
/// Hosting (Website) product-type definition (FRD 12-006 §12.6.2) — mirrors
/// <see cref="VoiceServiceProductType" />'s shape. Structural fields only.
/// </summary>
public class HostingServiceProductType : ServiceProductType
{
    /// <summary>
    /// This is the only field beyond the base, declared per subclass as on the sibling types.
    /// </summary>
    public ServiceAssetType ServiceAssetType { get; set; }
}
