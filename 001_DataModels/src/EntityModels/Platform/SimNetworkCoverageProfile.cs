namespace DataModels.EntityModels.Platform;

public class SimNetworkCoverageProfile
{
    public Guid Id { get; set; }
}
