namespace DataModels.EntityModels.Platform.Acs;

public class AcsDeviceConfigOverride
{
    public Guid Id { get; set; }
    public virtual AcsDevice? AcsDevice { get; set; }
    public Guid AcsDeviceId { get; set; }
}
