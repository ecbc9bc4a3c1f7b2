namespace DataModels.EntityModels.Commercial;

/// <summary>
/// A charge billed every period.
/// </summary>
public class RecurringItem
{
    public Guid Id { get; set; }
}
