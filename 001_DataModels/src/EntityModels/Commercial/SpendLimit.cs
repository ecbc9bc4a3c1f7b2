namespace DataModels.EntityModels.Commercial;

public class SpendLimit
{
    public Guid Id { get; set; }
    public decimal AlertThresholdPercentage { get; set; }
}
