namespace Softphone.Shared.Services.Interfaces;

/// <summary>
/// What <see cref="ISipGatewayProvisionService.ProvisionAsync"/> sends to the gateway.
/// </summary>
public class GatewayProvisionRequest
{
}

/// <summary>
/// The gateway's answer to a provisioning attempt.
/// </summary>
public class GatewayProvisionResult
{
    public GatewayProvisionOutcome Outcome { get; set; }
}
