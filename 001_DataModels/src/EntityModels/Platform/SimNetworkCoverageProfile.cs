namespace DataModels.EntityModels.Platform;

/// <summary>
/// Network coverage a SIM product offers.
/// </summary>
public class SimNetworkCoverageProfile
{
    public Guid Id { get; set; }
}
