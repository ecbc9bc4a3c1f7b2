using Softphone.Shared.Data.Entities;

namespace Softphone.Shared.Services;

/// <summary>
/// Service for Beacon shared address books — the admin-defined address 
/// books the user can see via "Common Access" or when they are an 
/// address book owner. Backed by a local SQLite cache of 
/// <see cref="CachedAddressBook"/> and <see cref="CachedAddressBookContact"/>
/// which is refreshed on login and on demand.
/// </summary>
public interface ISharedAddressBookService
{
    /// <summary>
    /// Gets all cached shared address books (Address Books owned by this
    /// tenant, as synced from the server).
    /// </summary>
    Task<List<CachedAddressBook>> GetAddressBooksAsync(
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Gets cached contacts across all (or a subset of) shared address books.
    /// </summary>
    /// <param name="directoryIds">
    /// Optional list of address book IDs (now TEL-BOOK IDs) to filter to.
    /// Pass null / empty for all.
    /// </param>
    Task<List<CachedAddressBookContact>> GetContactsAsync(
        IReadOnlyCollection<Guid>? directoryIds = null,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Gets cached contacts belonging to any address book attached to the
    /// given phone system.
    /// </summary>
    Task<List<CachedAddressBookContact>> GetContactsForPhoneSystemAsync(
        Guid phoneSystemId,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Syncs address books and their contacts from server to local database.
    /// </summary>
    Task<int> SyncAsync(bool forceRefresh = false, CancellationToken cancellationToken = default);

    /// <summary>
    /// Gets the last time shared address books were synced.
    /// </summary>
    Task<DateTime?> GetLastSyncTimeAsync(CancellationToken cancellationToken = default);

    /// <summary>
    /// Adds a new static contact to an address book.
    /// </summary>
    Task<CachedAddressBookContact?> AddContactAsync(
        Guid directoryId,
        string name,
        string number,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Updates an existing static contact.
    /// </summary>
    Task<CachedAddressBookContact?> UpdateContactAsync(
        Guid directoryId,
        Guid entryId,
        string name,
        string number,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Deletes a static contact.
    /// </summary>
    Task<bool> DeleteContactAsync(
        Guid directoryId,
        Guid entryId,
        CancellationToken cancellationToken = default);
}
