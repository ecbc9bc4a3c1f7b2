namespace DataModels.EntityModels.NetworkAppliances;

public class NetworkApplianceActivationToken
{
    public Guid Id { get; set; }
}
