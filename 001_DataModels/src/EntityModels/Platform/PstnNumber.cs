namespace DataModels.EntityModels.Platform;

/// <summary>
/// A public telephone number held by a carrier, with its costs.
/// </summary>
public class PstnNumber
{
    public Guid Id { get; set; }
    public decimal SetupCost { get; set; }
    public decimal MonthlyCost { get; set; }
    public decimal PerMinuteCost { get; set; }
}
