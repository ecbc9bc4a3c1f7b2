namespace DataModels.EntityModels.Platform.Acs;

/// <summary>
/// Device profile the ACS configures by.
/// </summary>
public class AcsDeviceProfile
{
    public Guid Id { get; set; }
}
