using Softphone.Shared.Models;

namespace Softphone.Shared.Services.Interfaces;

/// <summary>What the SIP domain lookup answers for one domain.</summary>
public class SipDomainLookupResult
{
    public bool IsOnNet { get; set; }
    public string? MatchedDomainName { get; set; }
    public List<SipServerEndpointInfo>? Endpoints { get; set; }
    public List<SipPushGatewayInfo>? PushGateways { get; set; }
    public SipMediaServicesInfo? MediaServices { get; set; }
}
