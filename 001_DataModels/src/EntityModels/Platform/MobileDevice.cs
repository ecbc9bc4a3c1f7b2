namespace DataModels.EntityModels.Platform;

/// <summary>
/// A user's mobile device and the lines on it.
/// </summary>
public class MobileDevice
{
    public Guid Id { get; set; }
    public virtual ICollection<MobileDeviceLine> DeviceLines { get; set; } = new List<MobileDeviceLine>();
    public virtual ApplicationUser? User { get; set; }
    public string UserId { get; set; } = string.Empty;
}
