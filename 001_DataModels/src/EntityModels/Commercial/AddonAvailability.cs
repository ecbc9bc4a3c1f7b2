/*
 * Join row that offers one Addon for one ServiceProductType, with DisplayOrder (default 1) giving
 * its position among that product type's addons.
 */
namespace DataModels.EntityModels.Commercial;

public class AddonAvailability
{
    public Guid Id { get; set; }

    public Guid AddonId { get; set; }
    public virtual Addon Addon { get; set; }

    public Guid ServiceProductTypeId { get; set; }
    public virtual ServiceProductType ServiceProductType { get; set; }

    public int DisplayOrder { get; set; } = 1;
    public DateTime CreatedAtUtc { get; set; } = DateTime.UtcNow;
}
