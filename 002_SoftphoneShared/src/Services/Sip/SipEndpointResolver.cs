using Softphone.Shared.Models;

namespace Softphone.Shared.Services.Sip;

/// <summary>
/// Picks the WebSocket endpoint an account registers through, from the endpoints the SIP
/// domain lookup stored on the account.
/// </summary>
public static class SipEndpointResolver
{
    /// <summary>
    /// The ws/wss endpoint with the lowest priority value (first listed on a tie), or null when
    /// the account has none.
    /// </summary>
    public static SipServerEndpointInfo? ResolvePreferred(SipAccount account) =>
        account.Endpoints
            .Where(e => !string.IsNullOrWhiteSpace(e.Host) && e.Port > 0
                        && (string.Equals(e.Transport, "wss", StringComparison.OrdinalIgnoreCase)
                            || string.Equals(e.Transport, "ws", StringComparison.OrdinalIgnoreCase)))
            .OrderBy(e => e.Priority)
            .FirstOrDefault();
}
