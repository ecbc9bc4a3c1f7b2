namespace Softphone.Shared.Models;

/// <summary>A SIP-over-WSS endpoint the domain lookup gives for an account.</summary>
public class SipServerEndpointInfo
{
    public string Host { get; set; } = string.Empty;
    public int Port { get; set; }
    public string? Path { get; set; }
    public string Transport { get; set; } = "wss";
    public int Priority { get; set; }
}

/// <summary>A push gateway region an off-net account can be reached through.</summary>
public class SipPushGatewayInfo
{
    public string Region { get; set; } = string.Empty;
    public int Priority { get; set; }
}

/// <summary>Media services (STUN list, TURN credential endpoint) the domain lookup gives.</summary>
public class SipMediaServicesInfo
{
    public List<string> Stun { get; set; } = new();
    public string? TurnCredentialEndpoint { get; set; }
}

/// <summary>Short-lived TURN credential minted by the TURN credential endpoint.</summary>
public class TurnCredentialResult
{
    public List<string> Urls { get; set; } = new();
    public string Username { get; set; } = string.Empty;
    public string Password { get; set; } = string.Empty;
}
