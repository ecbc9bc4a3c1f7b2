namespace DataModels.EntityModels.NetworkAppliances;

/// <summary>
/// Token that activates a network appliance.
/// </summary>
public class NetworkApplianceActivationToken
{
    public Guid Id { get; set; }
}
