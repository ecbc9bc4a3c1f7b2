namespace DataModels.EntityModels.NetworkAppliances;

/// <summary>
/// A licence lease issued to an appliance.
/// </summary>
public class NetworkApplianceLeaseIssuance
{
    public Guid Id { get; set; }
}
