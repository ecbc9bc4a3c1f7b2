namespace DataModels.EntityModels.Platform;

/// <summary>
/// A RADIUS client and the response profile it gets.
/// </summary>
public class RadiusClient
{
    public Guid Id { get; set; }
    public virtual RadiusResponseProfile? ResponseProfile { get; set; }
    public Guid? ResponseProfileId { get; set; }
}
