/*
 * Entity row pricing a product: optional foreign keys to a service product type and an addon, a
 * list of organisation restrictions, and an optional ethernet match string.
 */
namespace DataModels.EntityModels.Commercial;

/// <summary>
/// A product priced in a price book.
/// </summary>
public class PriceBookEntry
{
    public Guid Id { get; set; }
    public virtual ServiceProductType? ServiceProductType { get; set; }
    public Guid? ServiceProductTypeId { get; set; }
    public virtual Addon? Addon { get; set; }
    public virtual ICollection<PriceBookEntryOrganisationRestriction> RestrictedOrganisations { get; set; } = new List<PriceBookEntryOrganisationRestriction>();
    public string? EthernetMatchCriteria { get; set; }
    public Guid? AddonId { get; set; }
}
