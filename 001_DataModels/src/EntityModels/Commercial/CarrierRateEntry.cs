namespace DataModels.EntityModels.Commercial;

/// <summary>
/// One carrier price for a dialled prefix within a rate sheet.
/// </summary>
public class CarrierRateEntry
{
    public Guid Id { get; set; }
    public virtual CarrierRateSheet? Sheet { get; set; }
    public Guid SheetId { get; set; }
    public string Prefix { get; set; } = string.Empty;
}
