namespace DataModels.EntityModels.Commercial;

/// <summary>
/// A product priced in a price book.
/// </summary>
public class PriceBookEntry
{
    public Guid Id { get; set; }
    public virtual ServiceProductType? ServiceProductType { get; set; }
    public Guid? ServiceProductTypeId { get; set; }
}
