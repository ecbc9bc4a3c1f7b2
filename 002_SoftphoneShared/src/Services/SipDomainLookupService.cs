using System.Net.Http.Json;
using System.Text.Json;
using Microsoft.Extensions.Logging;
using Softphone.Shared.Services.Interfaces;

namespace Softphone.Shared.Services;

/// <summary>
/// Asks the portal which SIP servers, push gateways and media services serve a SIP domain
/// (<c>GET api/v1/voice/sip-domain-lookup?domain=</c>). The HttpClient's BaseAddress is the
/// portal (set where the service is registered).
/// </summary>
public class SipDomainLookupService : ISipDomainLookupService
{
    private static readonly JsonSerializerOptions Json = new(JsonSerializerDefaults.Web);

    private readonly HttpClient _httpClient;
    private readonly ILogger<SipDomainLookupService>? _logger;

    public SipDomainLookupService(HttpClient httpClient, ILogger<SipDomainLookupService>? logger = null)
    {
        _httpClient = httpClient;
        _logger = logger;
    }

    /// <summary>
    /// Returns null when the lookup cannot be made or answered, so callers keep what they had.
    /// </summary>
    public async Task<SipDomainLookupResult> LookupAsync(string domain, CancellationToken cancellationToken = default)
    {
        try
        {
            var result = await _httpClient.GetFromJsonAsync<SipDomainLookupResult>(
                $"api/v1/voice/sip-domain-lookup?domain={Uri.EscapeDataString(domain)}", Json, cancellationToken);
            _logger?.LogInformation("[SIP-LOOKUP] {Domain}: onNet={OnNet}, endpoints={Count}",
                domain, result?.IsOnNet, result?.Endpoints?.Count ?? 0);
            return result!;
        }
        catch (Exception ex) when (ex is HttpRequestException or JsonException or TaskCanceledException)
        {
            _logger?.LogWarning(ex, "[SIP-LOOKUP] Lookup of {Domain} failed", domain);
            return null!;
        }
    }
}
