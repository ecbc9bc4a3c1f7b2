using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Softphone.Shared.Data.Entities;

namespace Softphone.Shared.Services;

/// <summary>
/// Service for IVR-matched personal contacts originating from the
/// PortalApp CRM Integration module (not to be confused with
/// <c>IAddressBookService</c>, which operates on Modular.Entities.Contact).
/// </summary>
public interface IContactsService
{
    /// <summary>
    /// Gets all cached personal contacts.
    /// </summary>
    Task<List<CachedContact>> GetAllContactsAsync(CancellationToken cancellationToken = default);

    /// <summary>
    /// Searches personal contacts by name or phone number (case-insensitive, contains match).
    /// </summary>
    Task<List<CachedContact>> SearchContactsAsync(string query, CancellationToken cancellationToken = default);

    /// <summary>
    /// Finds a personal contact by phone number (exact or normalized match).
    /// </summary>
    Task<CachedContact?> FindContactByPhoneNumberAsync(string phoneNumber, CancellationToken cancellationToken = default);

    /// <summary>
    /// Gets a personal contact by ID.
    /// </summary>
    Task<CachedContact?> GetContactByIdAsync(Guid contactId, CancellationToken cancellationToken = default);

    /// <summary>
    /// Syncs personal contacts from the server. Returns the synced count.
    /// </summary>
    Task<int> SyncContactsAsync(bool forceRefresh = false, CancellationToken cancellationToken = default);

    /// <summary>
    /// Gets the last sync time.
    /// </summary>
    Task<DateTime?> GetLastSyncTimeAsync();

    /// <summary>
    /// Toggles a contact's favourite flag in the local cache (device-only).
    /// Returns the new state. Raises <see cref="FavouritesChanged"/> on change.
    /// </summary>
    Task<bool> ToggleFavoriteAsync(Guid contactId, CancellationToken cancellationToken = default);

    /// <summary>
    /// Gets all cached contacts that are marked as favourites.
    /// </summary>
    Task<List<CachedContact>> GetFavoriteContactsAsync(CancellationToken cancellationToken = default);

    /// <summary>
    /// Returns whether a contact is currently marked as a favourite.
    /// </summary>
    Task<bool> IsFavoriteAsync(Guid contactId, CancellationToken cancellationToken = default);

    /// <summary>
    /// Set of contact IDs currently marked as favourites. Snapshot read —
    /// callers should call this when registering for
    /// <see cref="FavouritesChanged"/> to pick up changes that happened
    /// outside their subscription window.
    /// </summary>
    Task<HashSet<Guid>> GetFavoriteIdsAsync(CancellationToken cancellationToken = default);

    /// <summary>
    /// Raised when a contact's favourite flag changes. Subscribers should
    /// refresh their view of the favourite set.
    /// </summary>
    event EventHandler FavouritesChanged;
}
