namespace DataModels.EntityModels.Platform;

public class SsoTenantDomain
{
    public Guid Id { get; set; }
}
