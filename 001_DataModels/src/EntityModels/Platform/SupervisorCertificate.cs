namespace DataModels.EntityModels.Platform;

/// <summary>
/// Client certificate of a supervisor device.
/// </summary>
public class SupervisorCertificate
{
    public Guid Id { get; set; }
    public string Thumbprint { get; set; } = string.Empty;
    public DateTime NotAfter { get; set; }
    public virtual SupervisorDevice? SupervisorDevice { get; set; }
}
