namespace DataModels.EntityModels.Platform;

/// <summary>
/// An e-mail domain routed to an SSO provider.
/// </summary>
public class SsoTenantDomain
{
    public Guid Id { get; set; }
}
