/*
 * Fetches TURN credentials from the endpoint named in the media-services info and caches each
 * answer under its endpoint string with an expiry taken from the answer's TTL. A cached answer is
 * served until a minute before that expiry; after that, the next call fetches again. A failed or
 * unusable fetch returns null and leaves any cached entry in place, and Invalidate removes an
 * entry so the next call fetches anew.
 */
using System.Collections.Concurrent;
using System.Net.Http.Json;
using System.Text.Json;
using Microsoft.Extensions.Logging;
using Softphone.Shared.Models;
using Softphone.Shared.Services.Interfaces;

namespace Softphone.Shared.Services;

/// <summary>
/// Fetches short-lived TURN credentials from the credential endpoint the SIP domain lookup
/// handed out, and keeps each until a minute before it expires.
/// </summary>
public class TurnCredentialService : ITurnCredentialService
{
    private static readonly JsonSerializerOptions Json = new(JsonSerializerDefaults.Web);
    private static readonly TimeSpan RenewBeforeExpiry = TimeSpan.FromMinutes(1);

    private readonly HttpClient _httpClient;
    private readonly ILogger<TurnCredentialService>? _logger;
    /// <summary>
    /// Keyed by the endpoint string exactly as given, so endpoints that differ only in text get
    /// separate entries.
    /// </summary>
    private readonly ConcurrentDictionary<string, (TurnCredentialResult Result, DateTime ExpiresAtUtc)> _cache = new();

    public TurnCredentialService(HttpClient httpClient, ILogger<TurnCredentialService>? logger = null)
    {
        _httpClient = httpClient;
        _logger = logger;
    }

    private sealed class CredentialResponse
    {
        public List<string>? Urls { get; set; }
        public string? Username { get; set; }
        public string? Password { get; set; }
        public int TtlSeconds { get; set; }
    }

    /// <summary>Null when the media services name no endpoint or the endpoint gives nothing usable.</summary>
    public async Task<TurnCredentialResult> GetAsync(SipMediaServicesInfo mediaServices, CancellationToken cancellationToken = default)
    {
        var endpoint = mediaServices.TurnCredentialEndpoint;
        if (string.IsNullOrWhiteSpace(endpoint)) return null!;

        // For example, a TTL of 300 seconds is served from cache for about the first 240; a TTL of
        // 60 or less, including a missing TTL read as 0, is never served from cache.
        if (_cache.TryGetValue(endpoint, out var cached) && cached.ExpiresAtUtc - RenewBeforeExpiry > DateTime.UtcNow)
            return cached.Result;

        try
        {
            var response = await _httpClient.GetFromJsonAsync<CredentialResponse>(endpoint, Json, cancellationToken);
            // At least one URL and a username are required; a missing password is accepted and
            // becomes an empty string.
            if (response?.Urls is not { Count: > 0 } || string.IsNullOrEmpty(response.Username)) return null!;
            var result = new TurnCredentialResult
            {
                Urls = response.Urls,
                Username = response.Username,
                Password = response.Password ?? string.Empty
            };
            // Overwrites any earlier entry for the endpoint; the expiry counts from when the
            // answer arrived.
            _cache[endpoint] = (result, DateTime.UtcNow.AddSeconds(response.TtlSeconds));
            return result;
        }
        catch (Exception ex) when (ex is HttpRequestException or JsonException or TaskCanceledException)
        {
            _logger?.LogWarning(ex, "[TURN] Credential fetch failed");
            return null!;
        }
    }

    public void Invalidate(string? credentialEndpoint)
    {
        // A null or blank endpoint is ignored, matching GetAsync, which never caches under such a
        // key.
        if (!string.IsNullOrWhiteSpace(credentialEndpoint)) _cache.TryRemove(credentialEndpoint, out _);
    }
}
