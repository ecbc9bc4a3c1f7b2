namespace DataModels.EntityModels.Platform;

/// <summary>
/// A managed network device (stored TPH).
/// </summary>
public class NetworkDevice
{
    public Guid Id { get; set; }
}
