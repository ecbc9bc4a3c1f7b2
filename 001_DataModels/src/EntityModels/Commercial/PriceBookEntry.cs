namespace DataModels.EntityModels.Commercial;

public class PriceBookEntry
{
    public Guid Id { get; set; }
    public virtual ServiceProductType? ServiceProductType { get; set; }
    public Guid? ServiceProductTypeId { get; set; }
}
