namespace DataModels.EntityModels.Platform;

/// <summary>
/// A transmission path of a supervisor device.
/// </summary>
public class SupervisorDevicePath
{
    public Guid Id { get; set; }
    public Guid SupervisorDeviceId { get; set; }
    public string Path { get; set; } = string.Empty;
    public virtual SupervisorDevice? SupervisorDevice { get; set; }
}
