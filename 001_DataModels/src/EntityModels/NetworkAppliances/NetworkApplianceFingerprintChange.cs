namespace DataModels.EntityModels.NetworkAppliances;

/// <summary>
/// A change of an appliance's hardware fingerprint.
/// </summary>
public class NetworkApplianceFingerprintChange
{
    public Guid Id { get; set; }
    public virtual NetworkApplianceInstance? NetworkApplianceInstance { get; set; }
    public Guid NetworkApplianceInstanceId { get; set; }
    public DateTime ChangedAtUtc { get; set; }
}
