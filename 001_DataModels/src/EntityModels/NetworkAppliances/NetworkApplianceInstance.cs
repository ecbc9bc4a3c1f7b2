namespace DataModels.EntityModels.NetworkAppliances;

public class NetworkApplianceInstance
{
    public Guid Id { get; set; }
}
