namespace DataModels.EntityModels.NetworkAppliances;

/// <summary>
/// A change of an appliance's hardware fingerprint.
/// </summary>
public class NetworkApplianceFingerprintChange
{
    public Guid Id { get; set; }
}
