using DataModels.EntityModels.Platform;

namespace DataModels.EntityModels.Commercial;

/// <summary>
/// Maps a <see cref="ServiceProductType" /> (this platform's product name) to a specific
/// carrier <see cref="ConnectivityCarrierFttxProduct" />, so the matching wholesale (carrier) price
/// can be found for a service (FRD 12-006 §12.6.2, #2078).
/// </summary>
public class ServiceProductCarrierMapping
{
    public Guid Id { get; set; }

    public Guid ServiceProductTypeId { get; set; }

    public virtual ServiceProductType? ServiceProductType { get; set; }

    /// <summary>
    /// Each row pairs one product type with one carrier product. If rows have Priority 1 and 2, the
    /// row with 1 is used.
    /// </summary>
    public Guid ConnectivityCarrierFttxProductId { get; set; }

    public virtual ConnectivityCarrierFttxProduct? ConnectivityCarrierFttxProduct { get; set; }

    /// <summary>
    /// Tie-break when more than one mapping row exists for the same
    /// <see cref="ServiceProductType" /> — the lower <see cref="Priority" /> wins.
    /// </summary>
    public int Priority { get; set; } = 1;

    /// <summary>
    /// Stamped when the object is constructed, not when it is saved.
    /// </summary>
    public DateTime CreatedAtUtc { get; set; } = DateTime.UtcNow;
}
