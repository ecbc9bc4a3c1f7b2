namespace DataModels.EntityModels.Platform;

/// <summary>
/// Broadband coverage added by hand to the carrier data.
/// </summary>
public class SupplementaryBroadbandCoverage
{
    public Guid Id { get; set; }
}
