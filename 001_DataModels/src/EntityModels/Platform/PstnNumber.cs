namespace DataModels.EntityModels.Platform;

public class PstnNumber
{
    public Guid Id { get; set; }
    public decimal SetupCost { get; set; }
    public decimal MonthlyCost { get; set; }
    public decimal PerMinuteCost { get; set; }
}
