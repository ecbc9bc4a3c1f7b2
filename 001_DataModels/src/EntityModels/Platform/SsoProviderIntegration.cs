namespace DataModels.EntityModels.Platform;

/// <summary>
/// An organisation's single sign-on provider.
/// </summary>
public class SsoProviderIntegration
{
    public Guid Id { get; set; }
}
