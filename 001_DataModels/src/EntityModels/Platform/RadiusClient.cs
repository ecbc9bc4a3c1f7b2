namespace DataModels.EntityModels.Platform;

public class RadiusClient
{
    public Guid Id { get; set; }
    public virtual RadiusResponseProfile? ResponseProfile { get; set; }
    public Guid? ResponseProfileId { get; set; }
}
