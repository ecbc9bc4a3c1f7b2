namespace DataModels.EntityModels.NetworkAppliances;

public class NetworkApplianceFingerprintChange
{
    public Guid Id { get; set; }
}
