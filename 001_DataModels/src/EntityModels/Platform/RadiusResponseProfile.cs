namespace DataModels.EntityModels.Platform;

public class RadiusResponseProfile
{
    public Guid Id { get; set; }
}
