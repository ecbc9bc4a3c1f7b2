namespace Softphone.Shared.Services.Auth;

/// <summary>
/// Supplies the Beacon server portal URL at app startup.
///
/// The resolved host is consumed by the OAuth service when it builds the
/// authorize URL — change the host here and every downstream login call
/// picks up the new value.
/// </summary>
public interface IPortalHostProvider
{
    /// <summary>
    /// Returns the portal base URL (scheme + host, no path) that the
    /// sign-in flow should target. If the server-driven value hasn't
    /// been resolved yet, returns the configured fallback immediately — the
    /// caller shouldn't block here on a network round trip. Use
    /// <see cref="RefreshAsync"/> for the authoritative value.
    /// </summary>
    Task<string> GetPortalBaseUrlAsync(CancellationToken cancellationToken = default);

    /// <summary>
    /// Forces a fresh fetch from the Beacon server and updates the cached
    /// value. Returns the new portal base URL. Falls back on the
    /// previously-cached value (or the configured fallback) if the server
    /// is unreachable.
    /// </summary>
    Task<string> RefreshAsync(CancellationToken cancellationToken = default);

    /// <summary>
    /// Raised when the cached portal host changes — typically after a
    /// <see cref="RefreshAsync"/> call returns a different value than what
    /// was previously in use. Brand-aware features subscribe to this so a
    /// mid-session switch re-attaches the UI to the new portal without
    /// requiring an app restart. The event payload is the new portal base
    /// URL string.
    /// </summary>
    event EventHandler<string> PortalHostChanged;
}
