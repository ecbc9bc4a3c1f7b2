namespace Softphone.Shared.Services.Interfaces;

/// <summary>
/// Outcome of a gateway provisioning attempt.
/// </summary>
public enum GatewayProvisionOutcome
{
    /// <summary>
    /// Success is 0, so a default value reads as success; callers should set the outcome
    /// explicitly.
    /// </summary>
    Success = 0,
    CredentialsRejected = 1,
    Transient = 2,
    NotConfigured = 3
}
