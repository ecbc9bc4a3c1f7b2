using Softphone.Shared.Models;

namespace Softphone.Shared.Services.Interfaces;

/// <summary>
/// Fetches and caches TURN credentials for the configured media services.
/// </summary>
public interface ITurnCredentialService
{
    /// <summary>
    /// Returns a TURN credential result for the given media services.
    /// </summary>
    Task<TurnCredentialResult> GetAsync(SipMediaServicesInfo mediaServices, CancellationToken cancellationToken = default);

    /// <summary>Drops the cached credential for the endpoint.</summary>
    void Invalidate(string? credentialEndpoint);
}
