/*
 * Resolves the portal base URL in two steps. The first GetPortalBaseUrlAsync call reads the stored
 * host, or takes the configured fallback, and caches it in _current. RefreshAsync asks the domain
 * lookup about the default account's domain. Only an on-net answer whose portal URL differs from
 * the cached one replaces the cache, is written back to storage and raises PortalHostChanged.
 * Every other outcome, including a failed lookup, returns the previous value.
 */
using Microsoft.Extensions.Logging;
using Softphone.Shared.Services.Interfaces;

namespace Softphone.Shared.Services.Auth;

/// <summary>
/// The portal host, as the SIP domain lookup names it for the default account's domain. The last
/// value found is kept in storage, so a restart starts from it before the lookup answers; without
/// one the configured base URL is used.
/// </summary>
public sealed class PortalHostProvider : IPortalHostProvider
{
    private const string StorageKey = "beacon.portal.host";

    private readonly ISipAccountService _accounts;
    private readonly ISipDomainLookupService _lookup;
    private readonly IStorageService _storage;
    private readonly string _fallbackBaseUrl;
    private readonly ILogger<PortalHostProvider>? _logger;
    /// <summary>
    /// Null only until the first GetPortalBaseUrlAsync call; after that it always holds a
    /// normalised URL.
    /// </summary>
    private string? _current;

    public PortalHostProvider(
        ISipAccountService accounts,
        ISipDomainLookupService lookup,
        IStorageService storage,
        string fallbackBaseUrl,
        ILogger<PortalHostProvider>? logger = null)
    {
        _accounts = accounts;
        _lookup = lookup;
        _storage = storage;
        // Normalised once here so it compares equal with the normalised values that RefreshAsync
        // finds.
        _fallbackBaseUrl = Normalise(fallbackBaseUrl);
        _logger = logger;
    }

    public event EventHandler<string>? PortalHostChanged;

    public async Task<string> GetPortalBaseUrlAsync(CancellationToken cancellationToken = default)
    {
        // Once a value is cached, storage is not read again for the life of the instance.
        if (_current is not null)
        {
            return _current;
        }

        try
        {
            var stored = await _storage.GetAsync<string>(StorageKey);
            _current = string.IsNullOrWhiteSpace(stored) ? _fallbackBaseUrl : Normalise(stored);
        }
        catch (Exception ex)
        {
            _logger?.LogDebug(ex, "Stored portal host could not be read");
            _current = _fallbackBaseUrl;
        }
        return _current;
    }

    public async Task<string> RefreshAsync(CancellationToken cancellationToken = default)
    {
        // Fetched first so the early returns and the catch below always have a usable URL to hand
        // back.
        var previous = await GetPortalBaseUrlAsync(cancellationToken);
        try
        {
            var account = await _accounts.GetDefaultAccountAsync();
            if (account is null || string.IsNullOrWhiteSpace(account.Domain))
            {
                return previous;
            }

            var result = await _lookup.LookupAsync(account.Domain, cancellationToken);
            // Off-net or empty answers keep the current host and write nothing to storage.
            if (!result.IsOnNet || string.IsNullOrWhiteSpace(result.PortalBaseUrl))
            {
                return previous;
            }

            var found = Normalise(result.PortalBaseUrl);
            // The case-insensitive compare means only a real change writes storage and raises the
            // event.
            if (!string.Equals(found, previous, StringComparison.OrdinalIgnoreCase))
            {
                _current = found;
                await _storage.SetAsync(StorageKey, found);
                _logger?.LogInformation("Portal host is now {PortalHost}", found);
                PortalHostChanged?.Invoke(this, found);
            }
            return found;
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            // Cancellation is rethrown by the filter above; any other failure keeps the previous
            // host.
            _logger?.LogWarning(ex, "Portal host lookup failed; keeping {PortalHost}", previous);
            return previous;
        }
    }

    // Scheme and host only: a trailing slash or path would double up in the URLs built from it.
    private static string Normalise(string url) =>
        Uri.TryCreate(url.Trim(), UriKind.Absolute, out var uri) ? uri.GetLeftPart(UriPartial.Authority) : url.Trim().TrimEnd('/');
}
