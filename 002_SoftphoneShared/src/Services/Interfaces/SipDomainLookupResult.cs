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
    /// <summary>The portal that serves this domain's phone system (read by PortalHostProvider).</summary>
    public string? PortalBaseUrl { get; set; }
}
