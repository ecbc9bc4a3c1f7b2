namespace DataModels.EntityModels.Commercial;

/// <summary>
/// One line of an invoice.
/// </summary>
public class InvoiceLineItem
{
    public Guid Id { get; set; }
    public virtual Invoice? Invoice { get; set; }
    public Guid InvoiceId { get; set; }
    public string AggregationReference { get; set; } = string.Empty;
}
