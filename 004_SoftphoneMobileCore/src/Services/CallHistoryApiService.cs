/*
 * Fetches the detail, transcript and recording playback URL for one call over HTTP from the call
 * history endpoints. Each of the three public methods first asks IsOffNetAsync whether the given
 * extension's SIP account is off-net, and if so it returns null without sending a request.
 * Otherwise it sends a GET with the call id in the path, plus an X-Extension-Id header when an
 * extension is given, and deserializes the body with the shared case-insensitive options. A
 * non-success status yields null, while exceptions from sending or deserializing are logged and
 * rethrown, so callers must handle both outcomes.
 */
using System.Net.Http.Json;
using System.Text.Json;
using DataModels.ApiModels.SoftPhone;
using Microsoft.Extensions.Logging;
using Softphone.Shared.Services;

using Softphone.Shared.Services.Interfaces;

namespace Softphone.Mobile.Core.Services;

/// <summary>
/// Mobile implementation of ICallHistoryApiService.
/// Retrieves call details, transcripts and recording URLs from the call history API.
/// </summary>
public class CallHistoryApiService : ICallHistoryApiService
{
    /// <summary>
    /// Requests use relative paths, so this client needs a BaseAddress; without one SendAsync
    /// throws InvalidOperationException, which each catch block logs and rethrows.
    /// </summary>
    private readonly HttpClient _httpClient;
    /// <summary>
    /// Optional; when null, IsOffNetAsync reports on-net and every request is sent.
    /// </summary>
    private readonly ISipAccountService? _sipAccountService;
    private readonly ILogger<CallHistoryApiService>? _logger;
    /// <summary>
    /// Built once and reused by all three methods; case-insensitive matching lets camelCase JSON
    /// property names fill the PascalCase DTO properties.
    /// </summary>
    private readonly JsonSerializerOptions _jsonOptions;

    public CallHistoryApiService(
        HttpClient httpClient,
        ISipAccountService? sipAccountService = null,
        ILogger<CallHistoryApiService>? logger = null)
    {
        _httpClient = httpClient;
        _sipAccountService = sipAccountService;
        _logger = logger;
        _jsonOptions = new JsonSerializerOptions
        {
            PropertyNameCaseInsensitive = true
        };
    }

    /// <summary>
    /// Private shape of the recording info body; GetRecordingUrlAsync deserializes all of it but
    /// hands back only Url.
    /// </summary>
    private class RecordingInfoResponse
    {
        public Guid RecordingId { get; set; }
        public Guid CallId { get; set; }
        public string? Url { get; set; }
        public string? ContentType { get; set; }
        public int DurationSeconds { get; set; }
        public long FileSizeBytes { get; set; }
        public bool HasTranscription { get; set; }
    }

    /// <summary>
    /// Returns true when an extension is selected and its SIP account is marked off-net.
    /// Callers then skip the request and return null, so the call is shown without
    /// detail, transcript or recording.
    /// </summary>
    private async Task<bool> IsOffNetAsync(Guid? extensionId)
    {
        // With no extension or no account service there is nothing to check, so the call counts as
        // on-net.
        if (!extensionId.HasValue || _sipAccountService == null)
        {
            return false;
        }

        var sipAccount = await _sipAccountService.GetAccountAsync(extensionId.Value);
        // Only an account found with IsOnNet false counts as off-net; a null account gives null ==
        // false, which is false, so an unknown extension still gets its request sent.
        return sipAccount?.IsOnNet == false;
    }

    /// <summary>
    /// Fetches full call detail including transcription metadata.
    /// </summary>
    public async Task<CallDetailDto?> GetCallDetailAsync(Guid systemCallId, Guid? extensionId = null)
    {
        // The off-net check sits outside the try, so an exception from GetAccountAsync reaches the
        // caller without the error log below.
        if (await IsOffNetAsync(extensionId))
        {
            _logger?.LogDebug("[CallHistoryApi] Skipping call detail fetch for off-net extension {ExtensionId}", extensionId);
            return null;
        }

        try
        {
            _logger?.LogInformation("[CallHistoryApi] Fetching call detail for {SystemCallId}, ExtensionId: {ExtensionId}",
                systemCallId, extensionId?.ToString() ?? "default");
            var request = new HttpRequestMessage(HttpMethod.Get, $"/api/v1/voice/callhistory/{systemCallId}");
            if (extensionId.HasValue)
            {
                // The header is omitted when no extension is given, which the log line above
                // records as "default".
                request.Headers.Add("X-Extension-Id", extensionId.Value.ToString());
            }
            var response = await _httpClient.SendAsync(request);

            // HTTP errors come back as null rather than being thrown, unlike transport or JSON
            // failures, which go to the catch.
            if (!response.IsSuccessStatusCode)
            {
                _logger?.LogWarning("[CallHistoryApi] Failed to fetch call detail - Status: {StatusCode}",
                    response.StatusCode);
                return null;
            }

            // Can still return null if the body is the JSON literal null.
            var detail = await response.Content.ReadFromJsonAsync<CallDetailDto>(_jsonOptions);
            _logger?.LogInformation("[CallHistoryApi] Successfully fetched call detail");
            return detail;
        }
        catch (Exception ex)
        {
            _logger?.LogError(ex, "[CallHistoryApi] Error fetching call detail");
            // A bare throw rethrows with the original stack trace after logging, so the caller
            // sees the real failure.
            throw;
        }
    }

    /// <summary>
    /// Fetches full transcript with utterances.
    /// Uses unified endpoint: /api/v1/voice/callhistory/{systemCallId}/transcript
    /// </summary>
    public async Task<CallTranscriptDto?> GetCallTranscriptAsync(Guid systemCallId, Guid? extensionId = null)
    {
        if (await IsOffNetAsync(extensionId))
        {
            return null;
        }

        try
        {
            _logger?.LogInformation("[CallHistoryApi] Fetching transcript for {SystemCallId}, ExtensionId: {ExtensionId}",
                systemCallId, extensionId?.ToString() ?? "default");
            // Same request shape as GetCallDetailAsync, with the transcript path and
            // includeUtterances=true in the query string.
            var request = new HttpRequestMessage(HttpMethod.Get,
                $"/api/v1/voice/callhistory/{systemCallId}/transcript?includeUtterances=true");
            if (extensionId.HasValue)
            {
                request.Headers.Add("X-Extension-Id", extensionId.Value.ToString());
            }
            var response = await _httpClient.SendAsync(request);

            if (!response.IsSuccessStatusCode)
            {
                _logger?.LogWarning("[CallHistoryApi] Failed to fetch transcript - Status: {StatusCode}",
                    response.StatusCode);
                return null;
            }

            var transcript = await response.Content.ReadFromJsonAsync<CallTranscriptDto>(_jsonOptions);
            _logger?.LogInformation("[CallHistoryApi] Successfully fetched transcript");
            return transcript;
        }
        catch (Exception ex)
        {
            _logger?.LogError(ex, "[CallHistoryApi] Error fetching transcript");
            throw;
        }
    }

    /// <summary>
    /// Gets the playback URL for a call recording from the recording info endpoint.
    /// </summary>
    public async Task<string?> GetRecordingUrlAsync(Guid systemCallId, Guid? extensionId = null)
    {
        if (await IsOffNetAsync(extensionId))
        {
            return null;
        }

        try
        {
            _logger?.LogInformation("[CallHistoryApi] Fetching recording URL for system call {SystemCallId}, ExtensionId: {ExtensionId}",
                systemCallId, extensionId?.ToString() ?? "default");
            var request = new HttpRequestMessage(HttpMethod.Get, $"/api/v1/voice/callhistory/{systemCallId}/recording/info");
            if (extensionId.HasValue)
            {
                request.Headers.Add("X-Extension-Id", extensionId.Value.ToString());
            }
            var response = await _httpClient.SendAsync(request);

            if (!response.IsSuccessStatusCode)
            {
                _logger?.LogWarning("[CallHistoryApi] Failed to fetch recording URL - Status: {StatusCode}",
                    response.StatusCode);
                return null;
            }

            // The body is read as text and deserialized with the shared options; a null result or
            // a missing Url both give null.
            var json = await response.Content.ReadAsStringAsync();
            var result = JsonSerializer.Deserialize<RecordingInfoResponse>(json, _jsonOptions);
            _logger?.LogInformation("[CallHistoryApi] Successfully fetched recording URL");
            return result?.Url;
        }
        catch (Exception ex)
        {
            _logger?.LogError(ex, "[CallHistoryApi] Error fetching recording URL");
            throw;
        }
    }
}
