using Softphone.Shared.Models;

namespace Softphone.Shared.Services.Interfaces;

/// <summary>
/// Provisions push wake-up for the device through a SIP gateway.
/// </summary>
public interface ISipGatewayProvisionService
{
    /// <summary>
    /// Sends the provisioning request to the gateway.
    /// </summary>
    /// <param name="gatewayBaseUrl">Base URL of the gateway.</param>
    Task<GatewayProvisionResult> ProvisionAsync(
        string gatewayBaseUrl,
        GatewayProvisionRequest request,
        CancellationToken cancellationToken = default);
}
