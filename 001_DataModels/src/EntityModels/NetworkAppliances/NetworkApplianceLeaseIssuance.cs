namespace DataModels.EntityModels.NetworkAppliances;

public class NetworkApplianceLeaseIssuance
{
    public Guid Id { get; set; }
}
