namespace DataModels.EntityModels.Platform;

public class SupervisorCertificate
{
    public Guid Id { get; set; }
    public string Thumbprint { get; set; } = string.Empty;
    public DateTime NotAfter { get; set; }
    public virtual SupervisorDevice? SupervisorDevice { get; set; }
}
