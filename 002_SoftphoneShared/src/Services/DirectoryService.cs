using System.Collections.Concurrent;
using Microsoft.Extensions.Logging;
using Softphone.Shared.Models.Api;
using Softphone.Shared.Services.Interfaces;
using DataModels.ApiModels.Directories;

namespace Softphone.Shared.Services;

/// <summary>
/// Directories from the portal API, with their lists and entry pages held for a few minutes so
/// paging back and forth does not refetch.
/// </summary>
public class DirectoryService : IDirectoryService
{
    private static readonly TimeSpan CacheLifetime = TimeSpan.FromMinutes(5);
    private const int SearchPageSize = 100;

    private readonly IApiClient _apiClient;
    private readonly ILogger<DirectoryService>? _logger;
    private readonly ConcurrentDictionary<Guid, (DateTime At, List<DirectoryAccessInfo> Directories)> _directories = new();
    private readonly ConcurrentDictionary<(Guid DirectoryId, string Query), (DateTime At, DirectoryEntriesResult Result)> _entries = new();

    public DirectoryService(IApiClient apiClient, ILogger<DirectoryService>? logger = null)
    {
        _apiClient = apiClient;
        _logger = logger;
    }

    public async Task<List<DirectoryAccessInfo>> GetDirectoriesAsync(Guid extensionId, CancellationToken cancellationToken = default)
    {
        if (_directories.TryGetValue(extensionId, out var cached) && DateTime.UtcNow - cached.At < CacheLifetime)
        {
            return cached.Directories;
        }

        var response = await _apiClient.GetDirectoriesAsync(extensionId, cancellationToken);
        var directories = response?.Directories ?? new List<DirectoryAccessInfo>();
        _directories[extensionId] = (DateTime.UtcNow, directories);
        return directories;
    }

    public async Task<DirectoryEntriesResult> GetDirectoryEntriesAsync(Guid extensionId, Guid directoryId, DirectoryEntryQuery query, CancellationToken cancellationToken = default)
    {
        var key = (directoryId, $"{query.Search}|{query.SortBy}|{query.SortOrder}|{query.Page}|{query.PageSize}");
        if (_entries.TryGetValue(key, out var cached) && DateTime.UtcNow - cached.At < CacheLifetime)
        {
            return cached.Result;
        }

        // The client gives null when the directory is gone; that reads as an empty page.
        var result = await _apiClient.GetDirectoryEntriesAsync(extensionId, directoryId, query, cancellationToken)
            ?? new DirectoryEntriesResult { DirectoryId = directoryId };
        _entries[key] = (DateTime.UtcNow, result);
        return result;
    }

    public async Task<List<DirectoryEntryDto>> SearchDirectoryEntriesAsync(Guid extensionId, Guid directoryId, string searchTerm, CancellationToken cancellationToken = default)
    {
        var result = await GetDirectoryEntriesAsync(extensionId, directoryId, new DirectoryEntryQuery
        {
            Search = searchTerm?.Trim(),
            PageSize = SearchPageSize
        }, cancellationToken);
        return result.Entries;
    }

    public void InvalidateDirectoryCache(Guid directoryId)
    {
        foreach (var key in _entries.Keys.Where(k => k.DirectoryId == directoryId))
        {
            _entries.TryRemove(key, out _);
        }
        _logger?.LogDebug("Directory {DirectoryId} cache cleared", directoryId);
    }

    public void ClearAllCaches()
    {
        _entries.Clear();
        _directories.Clear();
    }
}
