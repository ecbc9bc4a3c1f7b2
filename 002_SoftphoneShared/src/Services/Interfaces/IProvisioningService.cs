using Softphone.Shared.Models;

namespace Softphone.Shared.Services.Interfaces;

/// <summary>
/// Applies SIP accounts delivered by provisioning tokens.
/// </summary>
public interface IProvisioningService
{
    /// <summary>
    /// Applies SIP provisioning from a provisioning token.
    /// </summary>
    Task<bool> HandleProvisioningFromTokenAsync(
        string token,
        Func<SipAccount, Task>? activateAccountAsync = null);
}
