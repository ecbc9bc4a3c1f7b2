namespace DataModels.EntityModels.Commercial;

public class RecurringItem
{
    public Guid Id { get; set; }
}
