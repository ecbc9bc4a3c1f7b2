namespace DataModels.EntityModels.Platform;

public class SupervisorDevicePath
{
    public Guid Id { get; set; }
    public Guid SupervisorDeviceId { get; set; }
    public string Path { get; set; } = string.Empty;
    public virtual SupervisorDevice? SupervisorDevice { get; set; }
}
