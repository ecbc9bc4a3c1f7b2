namespace DataModels.EntityModels.NetworkAppliances;

/// <summary>
/// A running network appliance.
/// </summary>
public class NetworkApplianceInstance
{
    public Guid Id { get; set; }
}
