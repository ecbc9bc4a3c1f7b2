namespace DataModels.EntityModels.Platform;

public class SsoProviderIntegration
{
    public Guid Id { get; set; }
}
