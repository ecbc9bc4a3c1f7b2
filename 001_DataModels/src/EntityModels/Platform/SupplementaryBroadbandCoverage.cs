namespace DataModels.EntityModels.Platform;

public class SupplementaryBroadbandCoverage
{
    public Guid Id { get; set; }
}
