using Softphone.Shared.Models.Api;
using DataModels.ApiModels.Directories;

namespace Softphone.Shared.Services;

/// <summary>
/// Service for managing directories including static, CRM, and shared directories
/// </summary>
public interface IDirectoryService
{
    /// <summary>
    /// Gets all directories the current user has access to
    /// </summary>
    Task<List<DirectoryAccessInfo>> GetDirectoriesAsync(Guid extensionId, CancellationToken cancellationToken = default);

    /// <summary>
    /// Gets paginated entries from a directory
    /// </summary>
    Task<DirectoryEntriesResult> GetDirectoryEntriesAsync(Guid extensionId, Guid directoryId, DirectoryEntryQuery query, CancellationToken cancellationToken = default);

    /// <summary>
    /// Searches directory entries
    /// </summary>
    Task<List<DirectoryEntryDto>> SearchDirectoryEntriesAsync(Guid extensionId, Guid directoryId, string searchTerm, CancellationToken cancellationToken = default);

    /// <summary>
    /// Discards any cached data for a single directory
    /// </summary>
    void InvalidateDirectoryCache(Guid directoryId);

    /// <summary>
    /// Discards all cached directory data
    /// </summary>
    void ClearAllCaches();
}
