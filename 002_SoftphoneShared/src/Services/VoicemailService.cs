/*
 * Wraps the portal API's voicemail calls for the extensions that TokenManager lists as signed in.
 * Box and message listings go through IApiClient, while the audio download uses a named HttpClient
 * with the extension's bearer token. A summed unread count is recomputed after each mark or delete
 * and reported when it differs from the last count. Listing a box also compares its message ids
 * with earlier listings of that box to report newly arrived messages.
 */
using System.Net.Http.Headers;
using Microsoft.Extensions.Logging;
using Softphone.Shared.Models.Api;
using Softphone.Shared.Services.Interfaces;

namespace Softphone.Shared.Services;

/// <summary>
/// Voicemail over the portal API for every signed-in extension: boxes, messages, read state,
/// deletion and audio. Keeps the total unread count and reports when it changes.
/// </summary>
public class VoicemailService : IVoicemailService
{
    private readonly IApiClient _apiClient;
    private readonly ITokenManager _tokenManager;
    private readonly IHttpClientFactory _httpClientFactory;
    private readonly ILogger<VoicemailService>? _logger;
    /// <summary>
    /// Box id to the message ids listed from it so far; nothing in this class removes entries, so a
    /// message deleted and listed again is not reported twice.
    /// </summary>
    private readonly Dictionary<Guid, HashSet<Guid>> _seenItems = new();
    /// <summary>
    /// Starts at -1, which no real count can equal, so the first count, even 0, raises
    /// UnreadCountChanged.
    /// </summary>
    private int _unreadCount = -1;

    public VoicemailService(
        IApiClient apiClient,
        ITokenManager tokenManager,
        IHttpClientFactory httpClientFactory,
        ILogger<VoicemailService>? logger = null)
    {
        _apiClient = apiClient;
        _tokenManager = tokenManager;
        _httpClientFactory = httpClientFactory;
        _logger = logger;
    }

    public event EventHandler<int>? UnreadCountChanged;

    public event EventHandler<VoicemailItemDto>? VoicemailReceived;

    public event EventHandler<Guid>? VoicemailDeleted;

    public Task<List<VoicemailBoxDto>> GetVoicemailBoxesAsync(Guid extensionId, CancellationToken cancellationToken = default) =>
        _apiClient.GetVoicemailBoxesAsync(extensionId, cancellationToken);

    public async Task<Dictionary<Guid, List<VoicemailBoxDto>>> GetVoicemailBoxesForAllExtensionsAsync(CancellationToken cancellationToken = default)
    {
        var result = new Dictionary<Guid, List<VoicemailBoxDto>>();
        // Extensions are read one after another, so one slow extension delays the rest.
        foreach (var extensionId in await _tokenManager.GetAuthenticatedExtensionsAsync())
        {
            try
            {
                // A null answer from the API becomes an empty list, so the extension still appears
                // with no boxes.
                result[extensionId] = await _apiClient.GetVoicemailBoxesAsync(extensionId, cancellationToken) ?? new();
            }
            catch (Exception ex) when (ex is not OperationCanceledException)
            {
                // One extension failing leaves the others listed.
                _logger?.LogWarning(ex, "Voicemail boxes of extension {ExtensionId} could not be read", extensionId);
            }
        }
        return result;
    }

    public async Task<Dictionary<Guid, int>> GetUnreadCountsForAllExtensionsAsync(CancellationToken cancellationToken = default)
    {
        var counts = new Dictionary<Guid, int>();
        // An extension whose boxes could not be read is missing from the boxes map, so it is
        // missing from these counts too.
        foreach (var (extensionId, boxes) in await GetVoicemailBoxesForAllExtensionsAsync(cancellationToken))
        {
            var unread = 0;
            foreach (var box in boxes)
            {
                // Passes no limit, so each box's full listing counts toward the unread total.
                var items = await _apiClient.GetVoicemailItemsAsync(extensionId, box.VoicemailId, null, cancellationToken);
                unread += items?.Count(i => !i.IsRead) ?? 0;
            }
            counts[extensionId] = unread;
        }
        return counts;
    }

    /// <summary>
    /// Lists a box's messages. A message not seen on an earlier listing of the same box is
    /// reported through <see cref="VoicemailReceived"/>.
    /// </summary>
    public async Task<List<VoicemailItemDto>> GetVoicemailItemsAsync(Guid extensionId, Guid voicemailId, int? limit = 50, CancellationToken cancellationToken = default)
    {
        var items = await _apiClient.GetVoicemailItemsAsync(extensionId, voicemailId, limit, cancellationToken) ?? new();
        List<VoicemailItemDto> received;
        lock (_seenItems)
        {
            // Decided before the set is created, so the first listing of a box only records its
            // ids.
            var firstListing = !_seenItems.TryGetValue(voicemailId, out var seen);
            seen ??= _seenItems[voicemailId] = new HashSet<Guid>();
            // Add runs before the firstListing test, so ids are recorded even on the first
            // listing; for example, a first listing of A and B reports nothing, and a later
            // listing of A, B and C reports only C.
            received = items.Where(i => seen.Add(i.Id) && !firstListing).ToList();
        }
        // Events are raised after the lock is released, so handlers may list boxes again without
        // deadlocking.
        foreach (var item in received)
        {
            VoicemailReceived?.Invoke(this, item);
        }
        return items;
    }

    public Task<VoicemailItemDto?> GetVoicemailItemAsync(Guid extensionId, Guid voicemailItemId, CancellationToken cancellationToken = default) =>
        _apiClient.GetVoicemailItemAsync(extensionId, voicemailItemId, cancellationToken);

    public async Task<int> GetUnreadCountAsync(CancellationToken cancellationToken = default)
    {
        var total = (await GetUnreadCountsForAllExtensionsAsync(cancellationToken)).Values.Sum();
        // Raised only on a change; a recount that lands on the same total stays silent.
        if (total != _unreadCount)
        {
            _unreadCount = total;
            UnreadCountChanged?.Invoke(this, total);
        }
        return total;
    }

    public async Task MarkAsListenedAsync(Guid extensionId, Guid voicemailItemId, CancellationToken cancellationToken = default)
    {
        await _apiClient.MarkVoicemailAsListenedAsync(extensionId, voicemailItemId, cancellationToken);
        // Recounts every box of every extension rather than adjusting the count by one.
        await RefreshUnreadCountAsync(cancellationToken);
    }

    public async Task MarkAsUnreadAsync(Guid extensionId, Guid voicemailItemId, CancellationToken cancellationToken = default)
    {
        await _apiClient.MarkVoicemailAsUnreadAsync(extensionId, voicemailItemId, cancellationToken);
        await RefreshUnreadCountAsync(cancellationToken);
    }

    public async Task DeleteVoicemailAsync(Guid extensionId, Guid voicemailItemId, CancellationToken cancellationToken = default)
    {
        await _apiClient.DeleteVoicemailAsync(extensionId, voicemailItemId, cancellationToken);
        // Raised only after the API call returns, since a failed delete throws before this line.
        VoicemailDeleted?.Invoke(this, voicemailItemId);
        await RefreshUnreadCountAsync(cancellationToken);
    }

    public Task<string> GetVoicemailAudioUrlAsync(Guid extensionId, Guid voicemailItemId, CancellationToken cancellationToken = default) =>
        Task.FromResult(_apiClient.GetVoicemailAudioUrl(voicemailItemId));

    /// <summary>
    /// Fetches the audio with the extension's token; null when the portal refuses or has none.
    /// </summary>
    public async Task<Stream?> DownloadVoicemailAudioAsync(Guid extensionId, Guid voicemailItemId, CancellationToken cancellationToken = default)
    {
        // May trigger a token refresh; null covers both a signed-out extension and a refused
        // refresh.
        var token = await _tokenManager.GetExtensionTokenAsync(extensionId, cancellationToken);
        if (string.IsNullOrEmpty(token))
        {
            _logger?.LogWarning("No token for extension {ExtensionId}; voicemail audio not downloaded", extensionId);
            return null;
        }

        using var request = new HttpRequestMessage(HttpMethod.Get, _apiClient.GetVoicemailAudioUrl(voicemailItemId));
        // Set by hand because the named client below is not IApiClient and carries no token of its
        // own.
        request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);
        using var response = await _httpClientFactory.CreateClient(nameof(VoicemailService)).SendAsync(request, cancellationToken);
        if (!response.IsSuccessStatusCode)
        {
            _logger?.LogWarning("Voicemail audio {ItemId} answered {Status}", voicemailItemId, (int)response.StatusCode);
            return null;
        }

        // The body is copied into memory because the response is disposed when the method returns;
        // the caller owns the returned stream.
        var buffer = new MemoryStream();
        await response.Content.CopyToAsync(buffer, cancellationToken);
        // Rewinds so the caller reads from the first byte.
        buffer.Position = 0;
        return buffer;
    }

    // The count is a convenience for badges; failing to refresh it never fails the action.
    private async Task RefreshUnreadCountAsync(CancellationToken cancellationToken)
    {
        try
        {
            // Any failure except cancellation is logged and dropped, so mark and delete still
            // complete.
            await GetUnreadCountAsync(cancellationToken);
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            _logger?.LogDebug(ex, "Unread voicemail count not refreshed");
        }
    }
}
