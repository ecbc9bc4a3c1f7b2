namespace DataModels.EntityModels.Platform;

/// <summary>
/// Attributes a RADIUS server returns.
/// </summary>
public class RadiusResponseProfile
{
    public Guid Id { get; set; }
}
