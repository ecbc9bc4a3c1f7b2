namespace Softphone.Shared.Services.Interfaces;

/// <summary>
/// Looks up the SIP servers for a domain.
/// </summary>
public interface ISipDomainLookupService
{
    /// <summary>
    /// Resolves <paramref name="domain"/> into a lookup result.
    /// </summary>
    Task<SipDomainLookupResult> LookupAsync(
        string domain,
        CancellationToken cancellationToken = default);
}
