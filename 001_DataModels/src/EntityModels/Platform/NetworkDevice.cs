namespace DataModels.EntityModels.Platform;

public class NetworkDevice
{
    public Guid Id { get; set; }
}
