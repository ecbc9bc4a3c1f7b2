namespace DataModels.EntityModels.Platform.Acs;

public class AcsDeviceProfile
{
    public Guid Id { get; set; }
}
