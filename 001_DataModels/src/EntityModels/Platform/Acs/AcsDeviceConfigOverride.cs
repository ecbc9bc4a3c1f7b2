namespace DataModels.EntityModels.Platform.Acs;

/// <summary>
/// A parameter value set for one device.
/// </summary>
public class AcsDeviceConfigOverride
{
    public Guid Id { get; set; }
    public virtual AcsDevice? AcsDevice { get; set; }
    public Guid AcsDeviceId { get; set; }
}
