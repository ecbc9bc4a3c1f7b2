namespace DataModels.EntityModels.Platform;

/// <summary>
/// Maps an SSO group to platform roles.
/// </summary>
public class SsoGroupMapping
{
    public Guid Id { get; set; }
}
