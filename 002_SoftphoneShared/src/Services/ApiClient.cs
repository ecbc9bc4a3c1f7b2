/*
 * Wraps the softphone's calls to its back-end HTTP API in typed async methods. Each method builds
 * a URL, attaches a bearer token for the given extension and turns the JSON reply into a model.
 * Most public methods go through one of the private verb helpers. These get a token from
 * EnsureAuthenticatedAsync and then call ExecuteRequestAsync, which sends a fresh clone per
 * attempt, retries idempotent verbs on transient failures, re-authenticates once after a 401 and
 * turns error statuses into typed exceptions. Two base URLs are kept: the main API, and an
 * extension services host that the voicemail and audio methods use. The recording-URL lookup and
 * the two provisioning-token calls skip this pipeline and handle their own responses, and the
 * provisioning calls send no bearer token.
 */
using System.Diagnostics;
using System.Net;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Net.Http;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Web;
using DataModels.ApiModels.Directories;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using Polly;
using Polly.Retry;
using Softphone.Shared.Models.Api;
using DeviceInfo = Softphone.Shared.Models.Api.DeviceInfo;
using Softphone.Shared.Models.Crm;
using Softphone.Shared.Services.Interfaces;

namespace Softphone.Shared.Services
{
    public class ApiClient : IApiClient
    {
        private readonly HttpClient _httpClient;
        private readonly ITokenManager _tokenManager;
        private readonly ILogger<ApiClient>? _logger;
        private readonly JsonSerializerOptions _jsonOptions;
        /// <summary>
        /// Shared by all instances and used only by GetCallRecordingUrlAsync. Automatic redirects
        /// are off, so a 301 or 302 comes back as the response itself and the caller can read its
        /// Location header instead of the client following it. Its 30 second timeout is separate
        /// from whatever the injected client uses.
        /// </summary>
        private static readonly HttpClient _noRedirectClient = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false })
        {
            Timeout = TimeSpan.FromSeconds(30)
        };

        /// <summary>
        /// Both URLs are kept without a trailing slash; the constructor and the property setters
        /// trim it, because every endpoint below is appended with a leading slash.
        /// </summary>
        private string _baseUrl = string.Empty;
        /// <summary>
        /// Host for the voicemail and audio routes; falls back to the main URL when no separate
        /// value is configured.
        /// </summary>
        private string _extensionServicesBaseUrl = string.Empty;

        /// <summary>
        /// The injected client carries all helper and provisioning traffic. The logger is optional,
        /// and every log call is skipped when it is null.
        /// </summary>
        public ApiClient(HttpClient httpClient, ITokenManager tokenManager, IConfiguration configuration, ILogger<ApiClient>? logger = null)
        {
            _httpClient = httpClient;
            _tokenManager = tokenManager;
            _logger = logger;

            // A missing key stops construction with InvalidOperationException, so every instance
            // has a non-null main URL before any request is built.
            _baseUrl = configuration["ApiSettings:BaseUrl"] ??
                    throw new InvalidOperationException(
                        "API base URL is not configured. Please set 'ApiSettings:BaseUrl' in configuration.");

            // A configured value ending in "/api/" becomes one ending in "/api", so appending
            // "/api/v1/contacts" gives a single slash at the join.
            _baseUrl = _baseUrl.TrimEnd('/');

            // Extension services (Auth, Voice, Devices) - defaults to main API URL
            _extensionServicesBaseUrl = (configuration["ApiSettings:ExtensionServicesBaseUrl"] ?? _baseUrl).TrimEnd('/');

            _logger?.LogInformation("ApiClient initialized with BaseUrl: {BaseUrl}", _baseUrl);

            // One options object serves every request body and response in this class. Reads match
            // property names without regard to case, and writes use camelCase and leave out null
            // properties. Enums travel as camelCase strings, and plain integers are still accepted
            // on read, so an enum member named MissedCall is written as "missedCall".
            _jsonOptions = new JsonSerializerOptions
            {
                PropertyNameCaseInsensitive = true,
                PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
                DefaultIgnoreCondition = System.Text.Json.Serialization.JsonIgnoreCondition.WhenWritingNull,
                Converters =
                {
                    new JsonStringEnumConverter(JsonNamingPolicy.CamelCase, allowIntegerValues: true)
                }
            };
        }

        /// <summary>
        /// Gets or sets the base URL for the API. Automatically trims trailing slashes.
        /// </summary>
        public string BaseUrl
        {
            get => _baseUrl;
            // Changing this later does not move ExtensionServicesBaseUrl, which was fixed at
            // construction time from configuration or from the main URL.
            set => _baseUrl = value.TrimEnd('/');
        }

        /// <summary>
        /// Gets or sets the base URL for extension services (Auth, Voice, Devices).
        /// Automatically trims trailing slashes.
        /// </summary>
        public string ExtensionServicesBaseUrl
        {
            get => _extensionServicesBaseUrl;
            set => _extensionServicesBaseUrl = value.TrimEnd('/');
        }

        /// <summary>
        /// Built fresh for each request because the exception filter captures that request's
        /// cancellation token. Retries are triggered by a 408, 503, 504 or 429 status, by a thrown
        /// HttpRequestException, or by a TaskCanceledException that did not come from the caller
        /// cancelling, which is how an HttpClient timeout shows up. With three retries a request is
        /// tried at most four times and waits up to 14 seconds in total between tries. If the last
        /// try still returns one of those statuses, that response is passed on and becomes an
        /// exception in HandleErrorResponseAsync.
        /// </summary>
        private AsyncRetryPolicy<HttpResponseMessage> CreateRetryPolicy(CancellationToken cancellationToken)
        {
            return Policy
                .HandleResult<HttpResponseMessage>(r =>
                    r.StatusCode == HttpStatusCode.RequestTimeout ||
                    r.StatusCode == HttpStatusCode.ServiceUnavailable ||
                    r.StatusCode == HttpStatusCode.GatewayTimeout ||
                    r.StatusCode == HttpStatusCode.TooManyRequests)
                .Or<HttpRequestException>()
                .Or<TaskCanceledException>(_ => !cancellationToken.IsCancellationRequested)
                .WaitAndRetryAsync(
                    retryCount: 3,
                    sleepDurationProvider: attempt => TimeSpan.FromSeconds(Math.Pow(2, attempt)), // 2s, 4s, 8s
                    onRetry: (outcome, timespan, retryCount, context) =>
                    {
                        // outcome.Result is null when the try ended in an exception, so the status
                        // placeholder logs as empty for network failures and timeouts.
                        _logger?.LogWarning(
                            "Request failed. Retry {RetryCount} after {Delay}ms. Status: {Status}",
                            retryCount,
                            timespan.TotalMilliseconds,
                            outcome.Result?.StatusCode);
                    });
        }

        /// <summary>
        /// The extensionId is not placed in the URL; it only selects which extension's bearer token
        /// is attached.
        /// </summary>
        public async Task<ExtensionsResponse?> GetMyExtensionsAsync(Guid extensionId, CancellationToken cancellationToken = default)
        {
            return await GetAsync<ExtensionsResponse>(extensionId, "/api/v1/extensions/me", cancellationToken);
        }

        /// <summary>
        /// Builds the query from the optional filters followed by the paging values, which are
        /// always present. With only direction "in bound", page 2 and the default size, the
        /// endpoint ends "?direction=in%20bound&amp;page=2&amp;pageSize=50".
        /// </summary>
        public async Task<CallHistoryResponse?> GetCallHistoryAsync(Guid extensionId, DateTime? startDate = null, DateTime? endDate = null, string? direction = null, int page = 1, int pageSize = 50, CancellationToken cancellationToken = default)
        {
            var queryParams = new List<string>();

            // Dates are formatted as they stand, with no conversion to UTC, and the format string
            // adds a literal T and Z, so a Local DateTime goes out with its local clock time.
            if (startDate.HasValue)
                queryParams.Add($"startDate={startDate.Value:yyyy-MM-ddTHH:mm:ssZ}");
            if (endDate.HasValue)
                queryParams.Add($"endDate={endDate.Value:yyyy-MM-ddTHH:mm:ssZ}");
            // Null and empty strings both leave the filter out; anything else is percent-escaped
            // so spaces or ampersands cannot split the query.
            if (!string.IsNullOrEmpty(direction))
                queryParams.Add($"direction={Uri.EscapeDataString(direction)}");

            queryParams.Add($"page={page}");
            queryParams.Add($"pageSize={pageSize}");

            // queryParams always holds at least page and pageSize, so the joined string is never
            // empty and the "?" always has something after it.
            var queryString = string.Join("&", queryParams);
            var endpoint = $"/api/v1/voice/callhistory/history?{queryString}";

            return await GetAsync<CallHistoryResponse>(extensionId, endpoint, cancellationToken);
        }

        public async Task<CallDetailResponse?> GetCallDetailsAsync(Guid extensionId, Guid callId, CancellationToken cancellationToken = default)
        {
            // Call ids are Guids, whose default string form needs no escaping in a path.
            var endpoint = $"/api/v1/voice/callhistory/{callId}";
            return await GetAsync<CallDetailResponse>(extensionId, endpoint, cancellationToken);
        }

        /// <summary>
        /// Asks the server for the recording and returns the target of its redirect rather than the
        /// audio itself. It uses the static no-redirect client directly, so unlike the helpers
        /// below it gets no retry, no 401 re-authentication and no typed error mapping. Network
        /// failures and timeouts surface as the client's own exceptions.
        /// </summary>
        public async Task<string?> GetCallRecordingUrlAsync(Guid extensionId, Guid callId, CancellationToken cancellationToken = default)
        {
            // Built on the main API URL, not on the extension services host.
            var url = $"{BaseUrl}/api/v1/voice/callhistory/{callId}/recording";

            var request = new HttpRequestMessage(HttpMethod.Get, url);

            // Add authentication header
            var token = await EnsureAuthenticatedAsync(extensionId, cancellationToken);
            // The token comes from the same lookup the helpers use, so a missing token throws
            // AuthenticationException before anything is sent.
            request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);

            // Send request with no redirect policy to get the 302 response
            var response = await _noRedirectClient.SendAsync(request, cancellationToken);

            // Only 302 and 301 count as success. A 200 with the audio inline, a 307, a 308 and
            // every error status fall through to the exception below.
            if (response.StatusCode == HttpStatusCode.Found || response.StatusCode == HttpStatusCode.Moved)
            {
                // Return the redirect URL
                var recordingUrl = response.Headers.Location?.ToString();
                // A redirect with no Location header also reaches the exception, so a returned
                // value is always a non-empty string; it is returned exactly as the server sent
                // it, relative or absolute.
                if (!string.IsNullOrEmpty(recordingUrl))
                {
                    return recordingUrl;
                }
            }

            // The response status goes on the exception, so callers can tell a 404 from a 403
            // without parsing the message.
            throw new ApiException("Failed to get recording URL", response.StatusCode);
        }

        public async Task<ContactListResponse?> GetContactsAsync(Guid extensionId, CancellationToken cancellationToken = default)
        {
            // Returns the full contact list from the main API; an empty reply body gives null.
            return await GetAsync<ContactListResponse>(extensionId, "/api/v1/contacts", cancellationToken);
        }

        public async Task<ContactListResponse?> SearchContactsAsync(Guid extensionId, string query, CancellationToken cancellationToken = default)
        {
            // Escaping keeps reserved characters from breaking the query, so "a&b" is sent as
            // "a%26b" instead of starting a second parameter.
            var encodedQuery = Uri.EscapeDataString(query);
            return await GetAsync<ContactListResponse>(extensionId, $"/api/v1/contacts/search?q={encodedQuery}", cancellationToken);
        }

        // ==================== Directories ====================

        public async Task<DirectoriesResponse?> GetDirectoriesAsync(Guid extensionId, CancellationToken cancellationToken = default)
        {
            // Uses the unversioned "/api/directories" path on the main URL, unlike the "/api/v1"
            // routes above.
            return await GetAsync<DirectoriesResponse>(extensionId, "/api/directories", cancellationToken);
        }

        public async Task<DirectoryEntriesResult?> GetDirectoryEntriesAsync(Guid extensionId, Guid directoryId, DirectoryEntryQuery query, CancellationToken cancellationToken = default)
        {
            // search is always present and becomes "search=" when the query has no search text.
            // The sort and paging values are passed through, escaped where they are strings. For
            // example, SortBy "name", SortOrder "asc", page 1 and size 25 give
            // "?search=&sortBy=name&sortOrder=asc&page=1&pageSize=25".
            var queryParams = $"?search={Uri.EscapeDataString(query.Search ?? "")}&sortBy={Uri.EscapeDataString(query.SortBy)}&sortOrder={Uri.EscapeDataString(query.SortOrder)}&page={query.Page}&pageSize={query.PageSize}";

            try
            {
                return await GetAsync<DirectoryEntriesResult>(extensionId, $"/api/directories/{directoryId}/entries{queryParams}", cancellationToken);
            }
            catch (NotFoundException)
            {
                // HandleErrorResponseAsync turns a 404 into NotFoundException; catching it here
                // lets callers treat an unknown directory as null while other failures still
                // throw.
                return null;
            }
        }

        public async Task<DirectoryEntryDto?> CreateDirectoryContactAsync(Guid extensionId, Guid directoryId, CreateStaticContactRequest request, CancellationToken cancellationToken = default)
        {
            try
            {
                // POST is not retried by ExecuteRequestAsync, so a transient failure reaches the
                // caller at once. A 204 or zero-length reply also yields null, the same value a
                // 404 produces below.
                return await PostAsync<CreateStaticContactRequest, DirectoryEntryDto>(extensionId, $"/api/directories/{directoryId}/contacts", request, cancellationToken);
            }
            catch (NotFoundException)
            {
                return null;
            }
        }

        public async Task<DirectoryEntryDto?> UpdateDirectoryContactAsync(Guid extensionId, Guid directoryId, Guid contactId, UpdateStaticContactRequest request, CancellationToken cancellationToken = default)
        {
            try
            {
                // PUT is retried on transient failures because ExecuteRequestAsync treats it as
                // idempotent; a 404 for either the directory or the contact becomes null.
                return await PutAsync<UpdateStaticContactRequest, DirectoryEntryDto>(extensionId, $"/api/directories/{directoryId}/contacts/{contactId}", request, cancellationToken);
            }
            catch (NotFoundException)
            {
                return null;
            }
        }

        /// <summary>
        /// Returns true once the DELETE completes with a success status and false on 404; other
        /// error statuses and network failures still throw.
        /// </summary>
        public async Task<bool> DeleteDirectoryContactAsync(Guid extensionId, Guid directoryId, Guid contactId, CancellationToken cancellationToken = default)
        {
            try
            {
                await DeleteAsync(extensionId, $"/api/directories/{directoryId}/contacts/{contactId}", cancellationToken);
                return true;
            }
            catch (NotFoundException)
            {
                return false;
            }
        }

        // ==================== CRM Integration ====================

        public async Task<CrmStatus?> GetCrmStatusAsync(Guid extensionId, CancellationToken cancellationToken = default)
        {
            try
            {
                // Failures caught as HttpRequestException yield null; any other exception passes
                // through to the caller.
                return await GetAsync<CrmStatus>(extensionId, "/api/crm/config", cancellationToken);
            }
            catch (HttpRequestException)
            {
                return null;
            }
        }

        public async Task<OAuthUrlResponse?> GetCrmOAuthUrlAsync(Guid extensionId, string provider, CancellationToken cancellationToken = default)
        {
            // The provider name is escaped into the query, so a name with spaces or symbols cannot
            // change the URL.
            var encodedProvider = Uri.EscapeDataString(provider);
            try
            {
                // As with the status call, only HttpRequestException is turned into null here.
                return await GetAsync<OAuthUrlResponse>(extensionId, $"/api/crm/oauth/authorize-url?provider={encodedProvider}", cancellationToken);
            }
            catch (HttpRequestException)
            {
                return null;
            }
        }

        public async Task DisconnectFromCrmAsync(Guid extensionId, CancellationToken cancellationToken = default)
        {
            // There is no catch here, so any failure from the DELETE, including a 404, reaches the
            // caller.
            await DeleteAsync(extensionId, "/api/crm/disconnect", cancellationToken);
        }

        public async Task<bool> TestCrmConnectionAsync(Guid extensionId, CancellationToken cancellationToken = default)
        {
            try
            {
                // The cast gives the null body its object type. PostAsync then sends the POST with
                // no content, and a zero-length or 204 reply counts as success.
                await PostAsync<object, object?>(extensionId, "/api/crm/test-connection", (object?)null, cancellationToken);
                // Reaching this line means ExecuteRequestAsync accepted the status, since it
                // throws for every non-success code.
                return true;
            }
            catch (HttpRequestException)
            {
                // A caught HttpRequestException reports the connection as failed instead of
                // throwing.
                return false;
            }
        }

        public async Task<List<CrmContact>> SearchCrmContactsByPhoneAsync(Guid extensionId, string phoneNumber, CancellationToken cancellationToken = default)
        {
            var encodedPhone = Uri.EscapeDataString(phoneNumber);
            try
            {
                // A reply with an empty body deserializes to null, so the ?? fallback keeps the
                // result non-null, just as the catch does.
                return await GetAsync<List<CrmContact>>(extensionId, $"/api/crm/contacts/search?phone={encodedPhone}", cancellationToken) ?? new List<CrmContact>();
            }
            catch (HttpRequestException)
            {
                return new List<CrmContact>();
            }
        }

        public async Task<List<CrmContact>> SearchCrmContactsAsync(Guid extensionId, string searchTerm, CancellationToken cancellationToken = default)
        {
            var encodedQuery = Uri.EscapeDataString(searchTerm);
            try
            {
                // Same search endpoint as the phone lookup but with a query parameter; results and
                // fallbacks behave the same way.
                return await GetAsync<List<CrmContact>>(extensionId, $"/api/crm/contacts/search?query={encodedQuery}", cancellationToken) ?? new List<CrmContact>();
            }
            catch (HttpRequestException)
            {
                return new List<CrmContact>();
            }
        }

        public async Task<string?> LogCrmCallActivityAsync(Guid extensionId, CallActivityRequest request, CancellationToken cancellationToken = default)
        {
            // The reply is read as a raw JsonElement, so only the activityId property has to be
            // present and any other fields are ignored.
            var response = await PostAsync<CallActivityRequest, JsonElement>(extensionId, "/api/crm/activities", request, cancellationToken);
            // TryGetProperty leaves the result null when the property is missing; a reply of
            // {"activityId":"A1"} gives "A1".
            return response.TryGetProperty("activityId", out var activityId) ? activityId.GetString() : null;
        }

        // ==================== Device Management ====================

        public async Task<RegisterDeviceResponse?> RegisterDeviceAsync(Guid extensionId, RegisterDeviceRequest request, CancellationToken cancellationToken = default)
        {
            // Device routes live on the main API URL, not on the extension services host.
            return await PostAsync<RegisterDeviceRequest, RegisterDeviceResponse>(extensionId, "/api/v1/devices/register", request, cancellationToken);
        }

        public async Task<UpdateDeviceTokenResponse?> UpdateDeviceTokenAsync(Guid extensionId, Guid deviceId, UpdateDeviceTokenRequest request, CancellationToken cancellationToken = default)
        {
            // Sent as a PUT, so ExecuteRequestAsync retries it on transient failures.
            return await PutAsync<UpdateDeviceTokenRequest, UpdateDeviceTokenResponse>(extensionId, $"/api/v1/devices/{deviceId}/token", request, cancellationToken);
        }

        public async Task UnregisterDeviceAsync(Guid extensionId, Guid deviceId, CancellationToken cancellationToken = default)
        {
            // Completes without a value; a 404 for an unknown device surfaces as
            // NotFoundException.
            await DeleteAsync(extensionId, $"/api/v1/devices/{deviceId}", cancellationToken);
        }

        public async Task<GetDevicesResponse?> GetDevicesAsync(Guid extensionId, CancellationToken cancellationToken = default)
        {
            return await GetAsync<GetDevicesResponse>(extensionId, "/api/v1/devices", cancellationToken);
        }

        public async Task<DeviceInfo?> GetDeviceAsync(Guid extensionId, Guid deviceId, CancellationToken cancellationToken = default)
        {
            // DeviceInfo here is the API model aliased at the top of the file, not any platform
            // type of the same name.
            return await GetAsync<DeviceInfo>(extensionId, $"/api/v1/devices/{deviceId}", cancellationToken);
        }

        // ==================== Voicemail ====================

        public async Task<List<VoicemailBoxDto>?> GetVoicemailBoxesAsync(Guid extensionId, CancellationToken cancellationToken = default)
        {
            // Every voicemail and audio call below passes the extension services URL as the
            // override, so these routes follow ApiSettings:ExtensionServicesBaseUrl when it is
            // set.
            return await GetAsync<List<VoicemailBoxDto>>(extensionId, "/api/v1/voice/voicemail/boxes", cancellationToken, _extensionServicesBaseUrl);
        }

        /// <summary>
        /// limit defaults to 50 and is sent as pageSize; passing null leaves the parameter out and
        /// the page size to the server.
        /// </summary>
        public async Task<List<VoicemailItemDto>?> GetVoicemailItemsAsync(Guid extensionId, Guid voicemailId, int? limit = 50, CancellationToken cancellationToken = default)
        {
            var endpoint = $"/api/v1/voice/voicemail/boxes/{voicemailId}/items";
            if (limit.HasValue)
                endpoint += $"?pageSize={limit.Value}";

            // The server wraps the items in a list response. Only its Items are returned, and an
            // empty body yields an empty list instead of null.
            var response = await GetAsync<VoicemailListResponseDto>(extensionId, endpoint, cancellationToken, _extensionServicesBaseUrl);
            return response?.Items ?? new List<VoicemailItemDto>();
        }

        public async Task<VoicemailItemDto?> GetVoicemailItemAsync(Guid extensionId, Guid voicemailItemId, CancellationToken cancellationToken = default)
        {
            // Fetches one item by id; a 404 surfaces as NotFoundException.
            return await GetAsync<VoicemailItemDto>(extensionId, $"/api/v1/voice/voicemail/items/{voicemailItemId}", cancellationToken, _extensionServicesBaseUrl);
        }

        public async Task MarkVoicemailAsListenedAsync(Guid extensionId, Guid voicemailItemId, CancellationToken cancellationToken = default)
        {
            // A POST with no body, so it is sent once; any reply content is ignored once the
            // status is a success.
            await PostAsync<object, object>(extensionId, $"/api/v1/voice/voicemail/items/{voicemailItemId}/mark-listened", (object?)null, cancellationToken, _extensionServicesBaseUrl);
        }

        public async Task MarkVoicemailAsUnreadAsync(Guid extensionId, Guid voicemailItemId, CancellationToken cancellationToken = default)
        {
            // Same shape as the listened marker, posted to the mark-unread route.
            await PostAsync<object, object>(extensionId, $"/api/v1/voice/voicemail/items/{voicemailItemId}/mark-unread", (object?)null, cancellationToken, _extensionServicesBaseUrl);
        }

        public async Task DeleteVoicemailAsync(Guid extensionId, Guid voicemailItemId, CancellationToken cancellationToken = default)
        {
            // Sent as a DELETE, so it is retried on transient failures.
            await DeleteAsync(extensionId, $"/api/v1/voice/voicemail/items/{voicemailItemId}", cancellationToken, _extensionServicesBaseUrl);
        }

        public async Task<List<VoicemailUserAccessDto>?> GetVoicemailUsersAsync(Guid extensionId, Guid voicemailId, CancellationToken cancellationToken = default)
        {
            // Returns null for an empty body rather than an empty list, unlike
            // GetVoicemailItemsAsync.
            return await GetAsync<List<VoicemailUserAccessDto>>(extensionId, $"/api/v1/voice/voicemail/boxes/{voicemailId}/users", cancellationToken, _extensionServicesBaseUrl);
        }

        public async Task AddVoicemailUserAccessAsync(Guid extensionId, Guid voicemailId, AddUserAccessRequest request, CancellationToken cancellationToken = default)
        {
            // The request object becomes the JSON body; as a POST it is sent once, and the reply
            // body is discarded.
            await PostAsync<AddUserAccessRequest, object>(extensionId, $"/api/v1/voice/voicemail/boxes/{voicemailId}/users", request, cancellationToken, _extensionServicesBaseUrl);
        }

        public async Task RemoveVoicemailUserAccessAsync(Guid extensionId, Guid voicemailId, string targetUserId, CancellationToken cancellationToken = default)
        {
            // targetUserId is inserted into the path as given, without escaping.
            await DeleteAsync(extensionId, $"/api/v1/voice/voicemail/boxes/{voicemailId}/users/{targetUserId}", cancellationToken, _extensionServicesBaseUrl);
        }

        public string GetVoicemailAudioUrl(Guid voicemailItemId)
        {
            // Only builds a string from the extension services URL; no request is sent and no
            // token is added to it.
            return $"{_extensionServicesBaseUrl}/api/v1/voice/voicemail/items/{voicemailItemId}/audio";
        }

        /// <summary>
        /// Get voicemail settings for an extension
        /// </summary>
        public async Task<VoicemailSettingsDto?> GetVoicemailSettingsAsync(
            Guid extensionId,
            Guid voicemailId,
            CancellationToken cancellationToken = default)
        {
            // Reads the settings from the extension services host; an empty body gives null.
            return await GetAsync<VoicemailSettingsDto>(
                extensionId,
                $"/api/v1/voice/extensions/voicemail",
                cancellationToken,
                _extensionServicesBaseUrl);
        }

        /// <summary>
        /// Get list of audio files in the tenant's library
        /// </summary>
        public async Task<List<AudioLibraryItemDto>> GetAudioLibraryAsync(
            Guid extensionId,
            CancellationToken cancellationToken = default)
        {
            // The list endpoint returns a wrapper object. Its Items are returned, and an empty
            // body gives an empty list.
            var response = await GetAsync<AudioLibraryListResponse>(
                extensionId,
                "/api/v1/voice/audio/library",
                cancellationToken,
                _extensionServicesBaseUrl);

            return response?.Items ?? new List<AudioLibraryItemDto>();
        }

        /// <summary>
        /// Private shape matching the audio library reply. Only Items is read, and it starts as an
        /// empty list, so a reply without that property still yields a list.
        /// </summary>
        private class AudioLibraryListResponse
        {
            public int TotalCount { get; set; }
            public List<AudioLibraryItemDto> Items { get; set; } = new();
        }

        /// <summary>
        /// Get list of voice artists available for TTS
        /// </summary>
        public async Task<List<VoiceArtistDto>> GetVoiceArtistsAsync(
            Guid extensionId,
            CancellationToken cancellationToken = default)
        {
            // Same pattern as the library listing, with the entries under an Artists property.
            var response = await GetAsync<VoiceArtistsListResponse>(
                extensionId,
                "/api/v1/voice/audio/artists",
                cancellationToken,
                _extensionServicesBaseUrl);

            return response?.Artists ?? new List<VoiceArtistDto>();
        }

        /// <summary>
        /// Private shape for the artists reply; Artists starts empty, so a reply that lacks it
        /// yields an empty list rather than null.
        /// </summary>
        private class VoiceArtistsListResponse
        {
            public int TotalCount { get; set; }
            public List<VoiceArtistDto> Artists { get; set; } = new();
        }

        /// <summary>
        /// Request TTS preview audio
        /// </summary>
        public async Task<byte[]?> PreviewAudioAsync(
            Guid extensionId,
            string script,
            Guid artistId,
            CancellationToken cancellationToken = default)
        {
            // The script and artist are wrapped in a request object and sent as camelCase JSON
            // through the shared options.
            var request = new AudioGeneratePreviewRequest
            {
                SimpleScript = script,
                ArtistId = artistId
            };

            // The reply body is returned as raw bytes without JSON parsing; an empty successful
            // body gives an empty array.
            return await PostForBytesAsync(
                extensionId,
                "/api/v1/voice/audio/preview",
                request,
                cancellationToken,
                _extensionServicesBaseUrl);
        }

        /// <summary>
        /// Save audio to library (generate full quality TTS and save)
        /// </summary>
        public async Task<AudioLibraryItemDto?> SaveAudioAsync(
            Guid extensionId,
            string name,
            string script,
            Guid artistId,
            CancellationToken cancellationToken = default)
        {
            // Unlike the preview, this returns the created library item parsed from JSON.
            var request = new AudioSaveRequest
            {
                Name = name,
                SimpleScript = script,
                ArtistId = artistId
            };

            // Sent as a POST, so a transient failure is not retried and reaches the caller.
            return await PostAsync<AudioSaveRequest, AudioLibraryItemDto>(
                extensionId,
                "/api/v1/voice/audio/save",
                request,
                cancellationToken,
                _extensionServicesBaseUrl);
        }

        /// <summary>
        /// Upload and save audio file
        /// </summary>
        public async Task<AudioLibraryItemDto?> UploadAudioAsync(
            Guid extensionId,
            string name,
            Stream stream,
            string fileName,
            CancellationToken cancellationToken = default)
        {
            // The form carries the display name and the file. The stream's content is read into
            // memory when ExecuteRequestAsync clones the request, not while this object is built.
            var content = new MultipartFormDataContent
            {
                { new StringContent(name), "name" },
                { new StreamContent(stream), "file", fileName }
            };

            // Sent once as a POST; the created library item is parsed from the JSON reply.
            return await PostMultipartAsync<AudioLibraryItemDto>(
                extensionId,
                "/api/v1/voice/audio/upload",
                content,
                cancellationToken,
                _extensionServicesBaseUrl);
        }

        /// <summary>
        /// Delete audio file from library
        /// </summary>
        public async Task DeleteAudioAsync(
            Guid extensionId,
            Guid audioId,
            CancellationToken cancellationToken = default)
        {
            // Removes one library item by id; as a DELETE it is retried on transient failures.
            await DeleteAsync(
                extensionId,
                $"/api/v1/voice/audio/{audioId}",
                cancellationToken,
                _extensionServicesBaseUrl);
        }

        /// <summary>
        /// Update voicemail greeting (activate saved audio or switch to built-in)
        /// </summary>
        /// <param name="extensionId">Extension ID</param>
        /// <param name="greetingAudioId">Audio file ID for custom greeting, or null for built-in</param>
        /// <param name="cancellationToken">Cancellation token</param>
        public async Task UpdateVoicemailGreetingAsync(
            Guid extensionId,
            Guid? greetingAudioId,
            CancellationToken cancellationToken = default)
        {
            // The shared options drop null properties on write unless the request type overrides
            // that. So for the built-in greeting, the body may carry no greeting id at all.
            var request = new UpdateVoicemailGreetingRequest
            {
                GreetingAudioId = greetingAudioId
            };

            // Uses the PATCH overload that discards the reply body; error statuses still surface
            // as exceptions from ExecuteRequestAsync.
            await PatchAsync(
                extensionId,
                $"/api/v1/voice/extensions/voicemail",
                request,
                cancellationToken,
                _extensionServicesBaseUrl);
        }

        public async Task<VoicemailSettingsDto?> UpdateVoicemailSettingsAsync(
            Guid extensionId,
            UpdateVoicemailSettingsRequest request,
            CancellationToken cancellationToken = default)
        {
            // Sends a partial settings update to the same route the greeting update uses, and
            // returns the settings parsed from the reply, or null for an empty body. PATCH is not
            // retried.
            return await PatchAsync<UpdateVoicemailSettingsRequest, VoicemailSettingsDto?>(
                extensionId,
                $"/api/v1/voice/extensions/voicemail",
                request,
                cancellationToken,
                _extensionServicesBaseUrl);
        }

        // ==================== Private HTTP Methods ====================

        private async Task<TResponse?> GetAsync<TResponse>(Guid extensionId, string endpoint, CancellationToken cancellationToken = default, string? baseUrlOverride = null)
        {
            // Each helper builds the full URL by plain concatenation, so an override must already
            // lack a trailing slash; both stored URLs are trimmed.
            var url = (baseUrlOverride ?? BaseUrl) + endpoint;
            var request = new HttpRequestMessage(HttpMethod.Get, url);
            // The token is fetched before sending, and EnsureAuthenticatedAsync throws if none can
            // be obtained, so every request from this helper carries a bearer header.
            var token = await EnsureAuthenticatedAsync(extensionId, cancellationToken);
            request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);

            // Passing extensionId enables the one-time 401 re-authentication inside
            // ExecuteRequestAsync.
            var response = await ExecuteRequestAsync(request, cancellationToken, extensionId: extensionId);
            // Error statuses have already thrown by this point, so only a success body is parsed;
            // an empty body gives default.
            return await DeserializeResponseAsync<TResponse>(response);
        }

        private async Task<TResponse?> PostAsync<TRequest, TResponse>(Guid extensionId, string endpoint, TRequest? data, CancellationToken cancellationToken = default, string? baseUrlOverride = null)
        {
            var url = (baseUrlOverride ?? BaseUrl) + endpoint;
            var request = new HttpRequestMessage(HttpMethod.Post, url);

            // A null payload sends a POST without content, as the voicemail markers and the CRM
            // connection test do.
            if (data != null)
            {
                var json = JsonSerializer.Serialize(data, _jsonOptions);
                request.Content = new StringContent(json, Encoding.UTF8, "application/json");
            }

            var token = await EnsureAuthenticatedAsync(extensionId, cancellationToken);
            request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);

            // This request is never sent itself. ExecuteRequestAsync sends clones, so the body
            // built here is copied once for each attempt.
            var response = await ExecuteRequestAsync(request, cancellationToken, extensionId: extensionId);

            // Handle empty responses for endpoints that return NoContent or have empty responses
            if (response.Content.Headers.ContentLength == 0 || response.StatusCode == HttpStatusCode.NoContent)
            {
                // Checked before the body is read, so a 204 or a declared zero length returns
                // default at once. A reply with no Content-Length header does not match and goes
                // on to parsing.
                return default(TResponse);
            }

            // Non-empty bodies go through the same parser as GET, so a literal JSON null still
            // raises ApiException for reference types.
            return await DeserializeResponseAsync<TResponse>(response);
        }

        private async Task<TResponse?> PutAsync<TRequest, TResponse>(Guid extensionId, string endpoint, TRequest data, CancellationToken cancellationToken = default, string? baseUrlOverride = null)
        {
            var url = (baseUrlOverride ?? BaseUrl) + endpoint;
            var request = new HttpRequestMessage(HttpMethod.Put, url);
            // PUT always sends a body; a null data value is serialized as the JSON literal null.
            var json = JsonSerializer.Serialize(data, _jsonOptions);
            request.Content = new StringContent(json, Encoding.UTF8, "application/json");

            var token = await EnsureAuthenticatedAsync(extensionId, cancellationToken);
            request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);

            var response = await ExecuteRequestAsync(request, cancellationToken, extensionId: extensionId);
            return await DeserializeResponseAsync<TResponse>(response);
        }

        private async Task DeleteAsync(Guid extensionId, string endpoint, CancellationToken cancellationToken = default, string? baseUrlOverride = null)
        {
            var url = (baseUrlOverride ?? BaseUrl) + endpoint;
            // DELETE sends no body, and any reply content is ignored once the status is a success.
            var request = new HttpRequestMessage(HttpMethod.Delete, url);
            var token = await EnsureAuthenticatedAsync(extensionId, cancellationToken);
            request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);

            await ExecuteRequestAsync(request, cancellationToken, extensionId: extensionId);
        }

        /// <summary>
        /// PatchAsync overload with no response type: it serializes the body like PUT and discards
        /// the reply.
        /// </summary>
        private async Task PatchAsync<TRequest>(Guid extensionId, string endpoint, TRequest data, CancellationToken cancellationToken = default, string? baseUrlOverride = null)
        {
            var url = (baseUrlOverride ?? BaseUrl) + endpoint;
            var request = new HttpRequestMessage(HttpMethod.Patch, url);
            var json = JsonSerializer.Serialize(data, _jsonOptions);
            request.Content = new StringContent(json, Encoding.UTF8, "application/json");

            var token = await EnsureAuthenticatedAsync(extensionId, cancellationToken);
            request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);

            await ExecuteRequestAsync(request, cancellationToken, extensionId: extensionId);
        }

        /// <summary>
        /// Builds the same request as the overload above, but parses the reply into TResponse.
        /// </summary>
        private async Task<TResponse?> PatchAsync<TRequest, TResponse>(Guid extensionId, string endpoint, TRequest data, CancellationToken cancellationToken = default, string? baseUrlOverride = null)
        {
            var url = (baseUrlOverride ?? BaseUrl) + endpoint;
            var request = new HttpRequestMessage(HttpMethod.Patch, url);
            var json = JsonSerializer.Serialize(data, _jsonOptions);
            request.Content = new StringContent(json, Encoding.UTF8, "application/json");

            var token = await EnsureAuthenticatedAsync(extensionId, cancellationToken);
            request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);

            var response = await ExecuteRequestAsync(request, cancellationToken, extensionId: extensionId);
            return await DeserializeResponseAsync<TResponse>(response);
        }

        /// <summary>
        /// Builds the request like PostAsync, but always serializes the body and returns the reply
        /// as bytes; non-success statuses have already thrown inside ExecuteRequestAsync.
        /// </summary>
        private async Task<byte[]?> PostForBytesAsync<TRequest>(Guid extensionId, string endpoint, TRequest data, CancellationToken cancellationToken = default, string? baseUrlOverride = null)
        {
            var url = (baseUrlOverride ?? BaseUrl) + endpoint;
            var request = new HttpRequestMessage(HttpMethod.Post, url);
            var json = JsonSerializer.Serialize(data, _jsonOptions);
            request.Content = new StringContent(json, Encoding.UTF8, "application/json");

            var token = await EnsureAuthenticatedAsync(extensionId, cancellationToken);
            request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);

            var response = await ExecuteRequestAsync(request, cancellationToken, extensionId: extensionId);
            return await response.Content.ReadAsByteArrayAsync(cancellationToken);
        }

        /// <summary>
        /// The caller's multipart content is attached as it is. CloneRequestAsync copies its
        /// Content-Type, boundary included, so the clone keeps the same multipart framing.
        /// </summary>
        private async Task<TResponse?> PostMultipartAsync<TResponse>(Guid extensionId, string endpoint, MultipartFormDataContent content, CancellationToken cancellationToken = default, string? baseUrlOverride = null)
        {
            var url = (baseUrlOverride ?? BaseUrl) + endpoint;
            var request = new HttpRequestMessage(HttpMethod.Post, url);
            request.Content = content;

            var token = await EnsureAuthenticatedAsync(extensionId, cancellationToken);
            request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);

            var response = await ExecuteRequestAsync(request, cancellationToken, extensionId: extensionId);
            return await DeserializeResponseAsync<TResponse>(response);
        }

        /// <summary>
        /// Central send path for the helpers. Each attempt sends a fresh clone, because HttpClient
        /// refuses to send the same HttpRequestMessage twice. isRetry marks the resend after
        /// re-authentication so that a second 401 is not handled again, and only calls that carry
        /// an extensionId can re-authenticate. Every non-success status that gets past these steps
        /// becomes an exception before the response is returned.
        /// </summary>
        private async Task<HttpResponseMessage> ExecuteRequestAsync(HttpRequestMessage request, CancellationToken cancellationToken, bool isRetry = false, Guid? extensionId = null)
        {
            try
            {
                HttpResponseMessage response;

                // Apply retry policy for GET and other idempotent requests
                if (request.Method == HttpMethod.Get ||
                    request.Method == HttpMethod.Head ||
                    request.Method == HttpMethod.Options ||
                    request.Method == HttpMethod.Put ||
                    request.Method == HttpMethod.Delete)
                {
                    // GET, HEAD, OPTIONS, PUT and DELETE go through the retry policy; POST, PATCH
                    // and any other method take the single-send branch.
                    var retryPolicy = CreateRetryPolicy(cancellationToken);
                    response = await retryPolicy.ExecuteAsync(
                        async ct =>
                        {
                            // Cloning inside the lambda gives each retry its own message and its
                            // own copy of the body.
                            var clonedRequest = await CloneRequestAsync(request);
                            return await _httpClient.SendAsync(clonedRequest, ct);
                        },
                        cancellationToken);
                }
                else
                {
                    // No retry for POST/PATCH (might not be idempotent)
                    var clonedRequest = await CloneRequestAsync(request);
                    // Still cloned, so the original stays unsent and can be cloned again for a
                    // resend after re-authentication.
                    response = await _httpClient.SendAsync(clonedRequest, cancellationToken);
                }

                // Handle 401 Unauthorized with full re-authentication (only for non-retry requests)
                if (response.StatusCode == HttpStatusCode.Unauthorized && !isRetry && extensionId.HasValue)
                {
                    // Reached on the first 401 when the caller gave an extension. The steps run in
                    // order: the cached token is cleared, stored credentials are used to sign in
                    // again, and a token is then read back.
                    _logger?.LogWarning("Received 401 Unauthorized for extension {ExtensionId} - attempting full re-authentication", extensionId);

                    // Invalidate cached token
                    _tokenManager.InvalidateExtensionTokenCache(extensionId.Value);

                    // Attempt full re-authentication using stored credentials
                    var reauthSucceeded = await _tokenManager.ReauthenticateExtensionAsync(extensionId.Value, cancellationToken);

                    // A failed re-authentication, or one that leaves no token, falls through to
                    // the warning below and then to HandleErrorResponseAsync, which throws
                    // AuthenticationException for the 401.
                    if (reauthSucceeded)
                    {
                        _logger?.LogInformation("Successfully re-authenticated extension {ExtensionId}, retrying request", extensionId);

                        // Get fresh extension token and retry with proper Bearer authentication
                        var freshToken = await _tokenManager.GetExtensionTokenAsync(extensionId.Value, cancellationToken);
                        if (!string.IsNullOrEmpty(freshToken))
                        {
                            var clonedRequest = await CloneRequestAsync(request);
                            // The clone has copied the old Authorization header, so it is replaced
                            // here with the fresh token.
                            clonedRequest.Headers.Authorization = new AuthenticationHeaderValue("Bearer", freshToken);
                            // Recursing with isRetry true sends the new clone through the same
                            // retry and error handling; a second 401 is not re-authenticated and
                            // becomes AuthenticationException.
                            return await ExecuteRequestAsync(clonedRequest, cancellationToken, isRetry: true, extensionId: extensionId);
                        }
                    }

                    _logger?.LogWarning("Failed to re-authenticate extension {ExtensionId} - user login required", extensionId);
                }

                // Handle specific HTTP status codes
                await HandleErrorResponseAsync(response);

                // Only success statuses reach this line, since HandleErrorResponseAsync throws for
                // all others.
                return response;
            }
            catch (HttpRequestException ex)
            {
                // Raised by SendAsync after the retry policy has used up its attempts, or at once
                // for POST and PATCH.
                _logger?.LogError(ex, "Network error occurred");
                throw new NetworkException("Network error occurred. Please check your internet connection.", ex);
            }
            catch (TaskCanceledException) when (cancellationToken.IsCancellationRequested)
            {
                // A cancellation requested by the caller passes through unchanged; this filter is
                // checked before the timeout catch below.
                throw; // Re-throw cancellation
            }
            catch (TaskCanceledException ex)
            {
                _logger?.LogError(ex, "Request timeout");
                // Any other TaskCanceledException is treated as a timeout of the injected client.
                throw new NetworkException("Request timeout. Please try again.", ex);
            }
        }

        /// <summary>
        /// Maps failure statuses to typed exceptions that carry the raw response text. The body is
        /// read before the switch, so every exception can include it.
        /// </summary>
        private async Task HandleErrorResponseAsync(HttpResponseMessage response)
        {
            if (response.IsSuccessStatusCode)
                return;

            var errorContent = await response.Content.ReadAsStringAsync();

            switch (response.StatusCode)
            {
                case HttpStatusCode.Unauthorized:
                    // Reached when a 401 could not be resolved by re-authentication, or when the
                    // resend itself got a 401.
                    throw new AuthenticationException("Authentication failed", errorContent);

                case HttpStatusCode.Forbidden:
                    throw new AuthorizationException("Access denied", errorContent);

                case HttpStatusCode.NotFound:
                    throw new NotFoundException("Resource not found", errorContent);

                // A 400 body shaped as a map of field names to message arrays becomes
                // ValidationException; anything else falls back to ApiException.
                case HttpStatusCode.BadRequest:
                    // Try to parse validation errors
                    try
                    {
                        // {"email":["required"]} parses into one key with one message. A body such
                        // as {"title":"x"} throws JsonException because the value is not an array,
                        // and goes to the generic path.
                        var errors = JsonSerializer.Deserialize<Dictionary<string, string[]>>(errorContent, _jsonOptions);
                        if (errors != null)
                        {
                            // Thrown inside the try, but the catch only handles JsonException, so
                            // this exception leaves the method.
                            throw new ValidationException("Validation failed", errors);
                        }
                    }
                    catch (JsonException)
                    {
                        // If parsing fails, throw generic API exception
                    }
                    // Also reached when the body is the literal null or is not valid JSON.
                    throw new ApiException("Bad request", response.StatusCode, errorContent);

                default:
                    // Covers every other failure status. That includes 408, 429, 503 and 504 after
                    // the retry policy has given up, and codes it never retries, such as 500.
                    throw new ApiException($"API error: {response.StatusCode}", response.StatusCode, errorContent);
            }
        }

        /// <summary>
        /// Reads the body as text first, so an empty or whitespace-only body returns default
        /// instead of failing to parse.
        /// </summary>
        private async Task<TResponse?> DeserializeResponseAsync<TResponse>(HttpResponseMessage response)
        {
            var content = await response.Content.ReadAsStringAsync();

            if (string.IsNullOrWhiteSpace(content))
                return default;

            try
            {
                var result = JsonSerializer.Deserialize<TResponse>(content, _jsonOptions);
                // A body of "null" parses to null for reference types and is rejected here. For
                // value types such as JsonElement the check never matches, so the parsed value is
                // returned.
                if (result == null)
                    throw new ApiException("Failed to deserialize response", response.StatusCode, content);

                return result;
            }
            catch (JsonException ex)
            {
                _logger?.LogError(ex, "Failed to deserialize response");
                // Malformed JSON or a shape mismatch ends up here; the original JsonException is
                // kept as the inner exception.
                throw new ApiException("Failed to parse server response", response.StatusCode, ex);
            }
        }

        /// <summary>
        /// Only the method, URI, request headers, body bytes and content headers carry over to the
        /// copy.
        /// </summary>
        private static async Task<HttpRequestMessage> CloneRequestAsync(HttpRequestMessage request)
        {
            var clone = new HttpRequestMessage(request.Method, request.RequestUri);

            foreach (var header in request.Headers)
            {
                // TryAddWithoutValidation copies header values as they are, Authorization
                // included, so no header is rejected during the copy.
                clone.Headers.TryAddWithoutValidation(header.Key, header.Value);
            }

            if (request.Content != null)
            {
                // Buffering the whole body as bytes gives the clone content that does not depend
                // on the original's stream.
                var content = await request.Content.ReadAsByteArrayAsync();
                clone.Content = new ByteArrayContent(content);

                // Content headers such as Content-Type are copied, so the new ByteArrayContent
                // goes out with the same media type and charset.
                foreach (var header in request.Content.Headers)
                {
                    clone.Content.Headers.TryAddWithoutValidation(header.Key, header.Value);
                }
            }

            return clone;
        }

        // ==================== URL Provisioning Methods ====================

        /// <summary>
        /// Gets information about a provisioning token without consuming it
        /// </summary>
        /// <param name="token">The provisioning token extracted from the URL</param>
        /// <param name="cancellationToken">Cancellation token</param>
        /// <returns>Token validity information including expiry and redemption status</returns>
        public async Task<DataModels.ApiModels.SoftPhone.ProvisioningTokenInfoResponse> GetProvisioningTokenInfoAsync(
            string token,
            CancellationToken cancellationToken = default)
        {
            // Uses the injected client directly, with no bearer token, no retry and no typed error
            // mapping; the token is inserted into the path without escaping.
            var fullUrl = _baseUrl + $"/api/voice/provisioning/tokens/{token}";
            // Only the base URL is logged, so the token in the path stays out of the log.
            _logger?.LogInformation("[PROVISIONING-API] Getting provisioning token info from {Url}", _baseUrl);

            // The stopwatch times just the round trip, for the log line below.
            var stopwatch = System.Diagnostics.Stopwatch.StartNew();
            var response = await _httpClient.GetAsync(
                fullUrl,
                cancellationToken);
            stopwatch.Stop();

            _logger?.LogInformation("[PROVISIONING-API] Response received in {ElapsedMs}ms - Status: {StatusCode}",
                stopwatch.ElapsedMilliseconds, response.StatusCode);

            if (!response.IsSuccessStatusCode)
            {
                _logger?.LogWarning("[PROVISIONING-API] Request failed - Status: {StatusCode}, URL: {Url}",
                    response.StatusCode, _baseUrl);

                // 404 and 410 get the invalid-or-expired message; every other failure status gets
                // a generic message that includes the status.
                if (response.StatusCode == HttpStatusCode.NotFound ||
                    response.StatusCode == HttpStatusCode.Gone)
                {
                    throw new ApiException(
                        "Provisioning token is invalid or has expired",
                        response.StatusCode);
                }

                throw new ApiException(
                    $"Failed to get provisioning token info: {response.StatusCode}",
                    response.StatusCode);
            }

            // Parsed with the shared options, so camelCase and case-insensitive matching apply
            // here as they do for the other calls.
            var result = await response.Content.ReadFromJsonAsync<DataModels.ApiModels.SoftPhone.ProvisioningTokenInfoResponse>(
                _jsonOptions,
                cancellationToken);

            // A body of JSON null gives null here and is reported as a parse failure.
            if (result == null)
            {
                _logger?.LogError("[PROVISIONING-API] Failed to parse response body");
                throw new ApiException(
                    "Failed to parse provisioning token info response",
                    response.StatusCode);
            }

            // The response is returned whatever these three flags say, so callers check Valid,
            // Expired and AlreadyRedeemed themselves.
            _logger?.LogInformation("[PROVISIONING-API] Retrieved token info - Valid: {Valid}, Expired: {Expired}, AlreadyRedeemed: {AlreadyRedeemed}",
                result.Valid, result.Expired, result.AlreadyRedeemed);

            return result;
        }

        /// <summary>
        /// Redeems a provisioning token and receives SIP account credentials
        /// This operation can only succeed once per token
        /// </summary>
        /// <param name="token">The provisioning token extracted from the URL</param>
        /// <param name="request">Device information for the redemption request</param>
        /// <param name="cancellationToken">Cancellation token</param>
        /// <returns>SIP account credentials and tenant configuration</returns>
        public async Task<DataModels.ApiModels.SoftPhone.RedeemProvisioningTokenResponse> RedeemProvisioningTokenAsync(
            string token,
            DataModels.ApiModels.SoftPhone.RedeemProvisioningTokenRequest request,
            CancellationToken cancellationToken = default)
        {
            // Takes the same direct path as the token lookup: no bearer token, no retry, and the
            // token goes into the path unescaped. The device details go in a JSON body serialized
            // with the shared options.
            var fullUrl = _baseUrl + $"/api/voice/provisioning/tokens/{token}/redeem";
            // Logs the device's identifying fields but not the token.
            _logger?.LogInformation("[PROVISIONING-API] Redeeming provisioning token for device {DeviceId} (ClientId: {ClientId}, Platform: {Platform}, AppVersion: {AppVersion})",
                request.DeviceId, request.ClientId, request.Platform, request.AppVersion);

            var stopwatch = System.Diagnostics.Stopwatch.StartNew();
            var response = await _httpClient.PostAsJsonAsync(
                fullUrl,
                request,
                _jsonOptions,
                cancellationToken);
            stopwatch.Stop();

            _logger?.LogInformation("[PROVISIONING-API] Response received in {ElapsedMs}ms - Status: {StatusCode}",
                stopwatch.ElapsedMilliseconds, response.StatusCode);

            if (!response.IsSuccessStatusCode)
            {
                _logger?.LogWarning("[PROVISIONING-API] Redemption failed - Status: {StatusCode}, URL: {Url}",
                    response.StatusCode, _baseUrl);

                // 404 and 410 get a fixed message. For other failure statuses the body is read as
                // a response object, and its Error text, when present, replaces the default
                // message.
                if (response.StatusCode == HttpStatusCode.NotFound ||
                    response.StatusCode == HttpStatusCode.Gone)
                {
                    throw new ApiException(
                        "Provisioning token is invalid, has expired, or has already been used",
                        response.StatusCode);
                }

                // Try to read error message from response
                var errorMessage = $"Failed to redeem provisioning token: {response.StatusCode}";
                // Any failure while reading the error body, including malformed JSON, is
                // swallowed, so the status-based message is still thrown.
                try
                {
                    var errorResponse = await response.Content.ReadFromJsonAsync<DataModels.ApiModels.SoftPhone.RedeemProvisioningTokenResponse>(
                        _jsonOptions,
                        cancellationToken);
                    if (!string.IsNullOrEmpty(errorResponse?.Error))
                    {
                        errorMessage = errorResponse.Error;
                    }
                }
                catch
                {
                    // Ignore errors reading error response
                }

                throw new ApiException(
                    errorMessage,
                    response.StatusCode);
            }

            var result = await response.Content.ReadFromJsonAsync<DataModels.ApiModels.SoftPhone.RedeemProvisioningTokenResponse>(
                _jsonOptions,
                cancellationToken);

            // A body of JSON null gives null here and is reported as a parse failure.
            if (result == null)
            {
                _logger?.LogError("[PROVISIONING-API] Failed to parse redemption response body");
                throw new ApiException(
                    "Failed to parse provisioning credentials response",
                    response.StatusCode);
            }

            // Logs only the success flag and the account's user name and domain. The result is
            // returned whatever Success says, so callers check it themselves.
            _logger?.LogInformation("[PROVISIONING-API] Redeemed token - Success: {Success}, Username: {Username}, Domain: {Domain}",
                result.Success, result.Account?.Username, result.Account?.Domain);

            return result;
        }

        /// <summary>
        /// Ensures we have a valid authentication token, attempting re-authentication if needed.
        /// </summary>
        private async Task<string> EnsureAuthenticatedAsync(Guid extensionId, CancellationToken cancellationToken)
        {
            // Try to get token from token manager
            var token = await _tokenManager.GetExtensionTokenAsync(extensionId, cancellationToken);

            // Any non-empty token is used as it is, and expiry is left to the token manager; a
            // token the server rejects is handled later by the 401 path in ExecuteRequestAsync.
            if (string.IsNullOrEmpty(token))
            {
                // No token - attempt lazy authentication using stored credentials
                _logger?.LogInformation("No token found for extension {ExtensionId}, attempting lazy authentication", extensionId);

                // Signs in lazily with stored credentials, using the same call as the 401 path.
                var authSucceeded = await _tokenManager.ReauthenticateExtensionAsync(extensionId, cancellationToken);

                if (authSucceeded)
                {
                    _logger?.LogInformation("Successfully authenticated extension {ExtensionId} using stored credentials", extensionId);
                    // The token is read back after re-authentication, because that call only
                    // reports success or failure.
                    token = await _tokenManager.GetExtensionTokenAsync(extensionId, cancellationToken);

                    if (!string.IsNullOrEmpty(token))
                    {
                        return token;
                    }
                }

                // Thrown both when re-authentication fails and when it reports success but leaves
                // no token; callers of the public methods see it before any request is sent.
                throw new AuthenticationException($"Not authenticated for extension {extensionId}. Please ensure the extension is registered and credentials are stored.");
            }

            return token;
        }

        /// <summary>
        /// Pairs a success flag with a settings payload. Its JSON names are fixed by attributes as
        /// "success" and "data", regardless of the naming policy.
        /// </summary>
        private class VoicemailSettingsApiResponse
        {
            [JsonPropertyName("success")]
            public bool Success { get; set; }

            [JsonPropertyName("data")]
            public VoicemailSettingsDto? Data { get; set; }
        }
    }
}
