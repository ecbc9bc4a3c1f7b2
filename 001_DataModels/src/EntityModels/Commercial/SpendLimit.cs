namespace DataModels.EntityModels.Commercial;

/// <summary>
/// A spending cap with the share of it at which an alert is raised.
/// </summary>
public class SpendLimit
{
    public Guid Id { get; set; }
    public decimal AlertThresholdPercentage { get; set; }
}
