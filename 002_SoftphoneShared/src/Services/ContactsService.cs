/*
 * Keeps a local cache of contacts and per-contact favourite flags, reading them from the local
 * database and handing contact refreshes to the sync service. Every database operation first
 * awaits database initialization, then opens its own context and disposes it before returning.
 * Read and write methods catch their own exceptions and return empty lists, null, false or 0, so
 * callers never see a failure directly. Favourites are stored as Settings rows keyed by a fixed
 * prefix plus the contact GUID, and a successful toggle raises FavouritesChanged. Phone lookups
 * and searches share the static NormalizePhoneNumber so that differently formatted numbers can
 * match.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using Softphone.Shared.Data;
using Softphone.Shared.Data.Entities;
using Softphone.Shared.Services.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Softphone.Shared.Services;

/// <summary>
/// Service for managing contact data, synchronization and local storage.
/// </summary>
public class ContactsService : IContactsService
{
    /// <summary>
    /// The factory lets each method create and dispose its own context instead of the service
    /// holding one context for its whole lifetime.
    /// </summary>
    private readonly IDbContextFactory<LocalDbContext> _dbContextFactory;
    private readonly IDbInitializationService _dbInitializationService;
    private readonly IApiClient _apiClient;
    private readonly ITokenManager _tokenManager;
    private readonly ISyncService _syncService;
    private readonly ILogger<ContactsService> _logger;
    /// <summary>
    /// A contact is a favourite when a Settings row exists whose key is this prefix followed by the
    /// GUID in its default hyphenated form; the readers recover the ID by stripping the prefix and
    /// never read the row's Value.
    /// </summary>
    private const string FavoritesSettingPrefix = "contact:favorite:";

    /// <summary>
    /// Raised only after a toggle has been saved, and exceptions thrown by handlers are caught and
    /// logged.
    /// </summary>
    public event EventHandler FavouritesChanged;

    public ContactsService(
        IDbContextFactory<LocalDbContext> dbContextFactory,
        IDbInitializationService dbInitializationService,
        IApiClient apiClient,
        ITokenManager tokenManager,
        ISyncService syncService,
        ILogger<ContactsService> logger)
    {
        _dbContextFactory = dbContextFactory;
        _dbInitializationService = dbInitializationService;
        _apiClient = apiClient;
        _tokenManager = tokenManager;
        _syncService = syncService;
        _logger = logger;
    }

    /// <summary>
    /// Opens a short-lived DbContext per operation.
    /// </summary>
    private async Task<LocalDbContext> OpenDbAsync(CancellationToken cancellationToken = default)
    {
        // Initialization is awaited before every context is created so that any public method can
        // be called first; the token is not passed to it, so cancellation only reaches context
        // creation and the queries.
        await _dbInitializationService.EnsureInitializedAsync();
        return await _dbContextFactory.CreateDbContextAsync(cancellationToken);
    }

    /// <summary>
    /// Gets all cached contacts from local database
    /// </summary>
    public async Task<List<CachedContact>> GetAllContactsAsync(CancellationToken cancellationToken = default)
    {
        try
        {
            _logger.LogDebug("Getting all contacts from local cache");
            // The context is disposed when the method returns, so the returned entities are no
            // longer attached to it and changes made to them are not saved by this service.
            await using var dbContext = await OpenDbAsync(cancellationToken);

            var contacts = await dbContext.Contacts
                .OrderBy(c => c.DisplayName)
                .ToListAsync(cancellationToken);

            _logger.LogDebug("Retrieved {Count} contacts from cache", contacts.Count);
            return contacts;
        }
        catch (Microsoft.Data.Sqlite.SqliteException sqlEx) when (sqlEx.SqliteErrorCode == 1)
        {
            _logger.LogDebug("Contacts table not yet created - returning empty list. Run SyncContactsAsync to populate.");
            return new List<CachedContact>();
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error getting contacts from cache");
            return new List<CachedContact>();
        }
    }

    /// <summary>
    /// Searches contacts by name or phone number (phone matching is normalized to handle prefixes/formatting)
    /// </summary>
    public async Task<List<CachedContact>> SearchContactsAsync(string query, CancellationToken cancellationToken = default)
    {
        try
        {
            // A blank query returns the full list, with GetAllContactsAsync's own error handling.
            if (string.IsNullOrWhiteSpace(query))
                return await GetAllContactsAsync(cancellationToken);

            _logger.LogDebug("Searching contacts for query: {Query}", query);

            // DisplayName and Email are lowercased in the query as well, so those matches ignore
            // case; Number and Extension are compared against the trimmed, lowercased term as
            // given.
            var searchTerm = query.ToLower().Trim();
            // The normalized form only matches stored numbers that contain those digits without
            // separators: "+1 (555) 123-4567" normalizes to "5551234567", which matches a stored
            // "5551234567" but not "555-123-4567".
            var normalizedNumber = NormalizePhoneNumber(query);

            await using var dbContext = await OpenDbAsync(cancellationToken);
            // A query with no digits, such as "bob", normalizes to "", and Contains("") is true
            // for every row, so the empty check keeps the number clause from matching all
            // contacts.
            var contacts = await dbContext.Contacts
                .Where(c =>
                    c.DisplayName.ToLower().Contains(searchTerm) ||
                    c.Number.Contains(searchTerm) ||
                    (normalizedNumber != "" && c.Number.Contains(normalizedNumber)) ||
                    (c.Extension != null && c.Extension.Contains(searchTerm)) ||
                    (c.Email != null && c.Email.ToLower().Contains(searchTerm)))
                .OrderBy(c => c.DisplayName)
                .ToListAsync(cancellationToken);

            _logger.LogDebug("Found {Count} contacts matching query: {Query}", contacts.Count, query);
            return contacts;
        }
        catch (Microsoft.Data.Sqlite.SqliteException sqlEx) when (sqlEx.SqliteErrorCode == 1)
        {
            _logger.LogDebug("Contacts table not yet created - returning empty list. Run SyncContactsAsync to populate.");
            return new List<CachedContact>();
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error searching contacts for query: {Query}", query);
            return new List<CachedContact>();
        }
    }

    /// <summary>
    /// Finds a contact by phone number (for auto-linking calls) - handles international formats
    /// </summary>
    public async Task<CachedContact?> FindContactByPhoneNumberAsync(string phoneNumber, CancellationToken cancellationToken = default)
    {
        try
        {
            // A blank number returns null without opening the database.
            if (string.IsNullOrWhiteSpace(phoneNumber))
                return null;

            _logger.LogDebug("Finding contact by phone number: {PhoneNumber}", phoneNumber);

            // Normalize the search phone number
            var normalizedNumber = NormalizePhoneNumber(phoneNumber);

            await using var dbContext = await OpenDbAsync(cancellationToken);

            // First try exact match
            var contact = await dbContext.Contacts
                .FirstOrDefaultAsync(c => c.Number == phoneNumber, cancellationToken);

            // The exact match on the raw string is tried first; the fallback normalizes in C#, so
            // it loads the whole Contacts table into memory and its cost grows with the cache
            // size.
            if (contact != null)
                return contact;

            // Then try normalized match
            var allContacts = await dbContext.Contacts.ToListAsync(cancellationToken);
            // When several contacts normalize to the same digits, the first one in the loaded list
            // wins. For example, a stored "020 7946 0000" gives "02079460000", which drops its
            // leading 0 to "2079460000", and the searched "+44 20 7946 0000" gives "442079460000",
            // which drops the 44 to the same "2079460000".
            contact = allContacts.FirstOrDefault(c =>
                NormalizePhoneNumber(c.Number) == normalizedNumber);

            if (contact != null)
            {
                _logger.LogDebug("Found contact by normalized number: {DisplayName}", contact.DisplayName);
            }

            return contact;
        }
        catch (Microsoft.Data.Sqlite.SqliteException sqlEx) when (sqlEx.SqliteErrorCode == 1)
        {
            _logger.LogDebug("Contacts table not yet created - returning null. Run SyncContactsAsync to populate.");
            return null;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error finding contact by phone number: {PhoneNumber}", phoneNumber);
            return null;
        }
    }

    /// <summary>
    /// Gets a contact by ID
    /// </summary>
    public async Task<CachedContact?> GetContactByIdAsync(Guid contactId, CancellationToken cancellationToken = default)
    {
        try
        {
            _logger.LogDebug("Getting contact by ID: {ContactId}", contactId);
            await using var dbContext = await OpenDbAsync(cancellationToken);

            var contact = await dbContext.Contacts
                .FirstOrDefaultAsync(c => c.Id == contactId, cancellationToken);

            return contact;
        }
        catch (Microsoft.Data.Sqlite.SqliteException sqlEx) when (sqlEx.SqliteErrorCode == 1)
        {
            _logger.LogDebug("Contacts table not yet created - returning null. Run SyncContactsAsync to populate.");
            return null;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error getting contact by ID: {ContactId}", contactId);
            return null;
        }
    }

    /// <summary>
    /// Syncs contacts from API and stores them in local database
    /// </summary>
    public async Task<int> SyncContactsAsync(bool forceRefresh = false, CancellationToken cancellationToken = default)
    {
        try
        {
            _logger.LogInformation("Syncing contacts from API (forceRefresh: {ForceRefresh})", forceRefresh);

            // Check if user is authenticated
            var extensionId = await _tokenManager.GetDefaultExtensionIdAsync();
            // With no default extension, or one that is not authenticated, the method returns 0,
            // the same value as a sync that changed nothing.
            if (!extensionId.HasValue || !await _tokenManager.IsExtensionAuthenticatedAsync(extensionId.Value))
            {
                _logger.LogWarning("Cannot sync contacts - not authenticated");
                return 0;
            }

            // Skip sync if not forced and was done recently (within 5 minutes)
            if (!forceRefresh)
            {
                // A null last-sync time, including the one returned on error, counts as never
                // synced, so the sync goes ahead. The stored time is compared with
                // DateTime.UtcNow, so the five-minute window only holds if it is stored in UTC; a
                // sync three minutes ago makes this call return 0.
                var lastSyncTime = await GetLastSyncTimeAsync();
                if (lastSyncTime.HasValue && DateTime.UtcNow - lastSyncTime.Value < TimeSpan.FromMinutes(5))
                {
                    _logger.LogDebug("Contacts synced recently, skipping sync");
                    return 0;
                }
            }

            // Use SyncService for proper sync state tracking
            var result = await _syncService.SyncContactsAsync(cancellationToken);

            if (result.Success)
            {
                _logger.LogInformation("Contacts synced successfully. Added: {Added}, Updated: {Updated}, Deleted: {Deleted}",
                    result.ItemsAdded, result.ItemsUpdated, result.ItemsDeleted);
                // The count covers added and updated items only, so a result with 2 added, 3
                // updated and 4 deleted returns 5.
                return result.ItemsAdded + result.ItemsUpdated;
            }
            else
            {
                _logger.LogError("Contacts sync failed: {Error}", result.ErrorMessage);
                return 0;
            }
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error syncing contacts");
            return 0;
        }
    }

    /// <summary>
    /// Gets the last contact sync time
    /// </summary>
    public async Task<DateTime?> GetLastSyncTimeAsync()
    {
        // Reads the time stored under the "sync:contacts:last" key; any failure is logged and
        // returns null.
        try
        {
            // Delegate to SyncService which has the proper implementation
            return await _syncService.GetLastSyncTimeAsync("sync:contacts:last");
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error getting last sync time");
            return null;
        }
    }

    /// <summary>
    /// Toggles favorite status for a contact
    /// </summary>
    public async Task<bool> ToggleFavoriteAsync(Guid contactId, CancellationToken cancellationToken = default)
    {
        try
        {
            _logger.LogDebug("Toggling favorite status for contact: {ContactId}", contactId);

            // The current state comes from IsFavoriteAsync, which uses its own context and returns
            // false if it fails, so the add-or-remove decision is made before this context opens.
            var isFavorite = await IsFavoriteAsync(contactId, cancellationToken);
            var key = $"{FavoritesSettingPrefix}{contactId}";

            await using var dbContext = await OpenDbAsync(cancellationToken);
            if (isFavorite)
            {
                // Remove from favorites
                var setting = await dbContext.Settings
                    .FirstOrDefaultAsync(s => s.Key == key, cancellationToken);
                // If the row is already gone, nothing is removed, but the method still saves and
                // reports the new state as false.
                if (setting != null)
                {
                    dbContext.Settings.Remove(setting);
                }
            }
            else
            {
                // Add to favorites
                var setting = new LocalSetting
                {
                    Key = key,
                    Value = "true"
                };
                // The Value "true" is never read; the presence of the row alone marks the
                // favourite.
                dbContext.Settings.Add(setting);
            }

            await dbContext.SaveChangesAsync(cancellationToken);
            _logger.LogDebug("Contact {ContactId} favorite status toggled to: {IsFavorite}", contactId, !isFavorite);
            // Handler exceptions are logged as a warning and do not change the returned status,
            // because the change has already been saved.
            try
            {
                FavouritesChanged?.Invoke(this, EventArgs.Empty);
            }
            catch (Exception ex)
            {
                _logger.LogWarning(ex, "FavouritesChanged handler threw");
            }
            // This returns the new status, but false is also returned on any failure, so false
            // does not prove the contact is no longer a favourite.
            return !isFavorite; // Return new favorite status
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error toggling favorite for contact: {ContactId}", contactId);
            return false;
        }
    }

    /// <summary>
    /// Gets all favorite contacts
    /// </summary>
    public async Task<List<CachedContact>> GetFavoriteContactsAsync(CancellationToken cancellationToken = default)
    {
        try
        {
            _logger.LogDebug("Getting favorite contacts");

            await using var dbContext = await OpenDbAsync(cancellationToken);

            // Get favorite contact IDs from settings
            var favoriteSettings = await dbContext.Settings
                .Where(s => s.Key.StartsWith(FavoritesSettingPrefix))
                .ToListAsync(cancellationToken);

            // Stripping the prefix leaves the GUID text; keys whose remainder does not parse are
            // skipped, so Parse only runs on strings that TryParse accepted.
            var favoriteIds = favoriteSettings
                .Select(s => s.Key.Replace(FavoritesSettingPrefix, ""))
                .Where(id => Guid.TryParse(id, out _))
                .Select(Guid.Parse)
                .ToList();

            // With no favourite IDs, the contacts query is skipped.
            if (!favoriteIds.Any())
            {
                return new List<CachedContact>();
            }

            // Get contacts that are favorites
            var favorites = await dbContext.Contacts
                .Where(c => favoriteIds.Contains(c.Id))
                .OrderBy(c => c.DisplayName)
                .ToListAsync(cancellationToken);

            // A favourite whose contact is not in the cache is left out silently, so this count
            // can be lower than the number of favourite rows.
            _logger.LogDebug("Retrieved {Count} favorite contacts", favorites.Count);
            return favorites;
        }
        catch (Microsoft.Data.Sqlite.SqliteException sqlEx) when (sqlEx.SqliteErrorCode == 1)
        {
            _logger.LogDebug("Contacts table not yet created - returning empty list. Run SyncContactsAsync to populate.");
            return new List<CachedContact>();
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error getting favorite contacts");
            return new List<CachedContact>();
        }
    }

    /// <summary>
    /// Checks if a contact is marked as favorite
    /// </summary>
    public async Task<bool> IsFavoriteAsync(Guid contactId, CancellationToken cancellationToken = default)
    {
        try
        {
            var key = $"{FavoritesSettingPrefix}{contactId}";
            await using var dbContext = await OpenDbAsync(cancellationToken);
            var setting = await dbContext.Settings
                .FirstOrDefaultAsync(s => s.Key == key, cancellationToken);

            // Only the row's existence matters. There is no SQLite-specific catch here, so a
            // missing Settings table returns false and is logged at error level.
            return setting != null;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error checking favorite status for contact: {ContactId}", contactId);
            return false;
        }
    }

    /// <summary>
    /// Gets all favourite contact IDs
    /// </summary>
    public async Task<HashSet<Guid>> GetFavoriteIdsAsync(CancellationToken cancellationToken = default)
    {
        try
        {
            await using var dbContext = await OpenDbAsync(cancellationToken);

            // Get favorite contact IDs from settings
            var favoriteIdStrings = await dbContext.Settings
                .Where(s => s.Key.StartsWith(FavoritesSettingPrefix))
                .Select(s => s.Key)
                .ToListAsync(cancellationToken);

            // The set removes duplicates, and keys that do not parse as GUIDs are skipped.
            var favoriteIds = new HashSet<Guid>();
            foreach (var idString in favoriteIdStrings)
            {
                if (Guid.TryParse(idString.Replace(FavoritesSettingPrefix, ""), out var id))
                {
                    favoriteIds.Add(id);
                }
            }

            return favoriteIds;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error getting favorite IDs");
            return new HashSet<Guid>();
        }
    }

    /// <summary>
    /// Normalizes phone number by removing formatting and country codes for comparison
    /// </summary>
    public static string NormalizePhoneNumber(string phoneNumber)
    {
        // Null and empty both give "", which SearchContactsAsync uses to skip its normalized
        // clause.
        if (string.IsNullOrEmpty(phoneNumber))
            return "";

        // Remove all non-digit characters
        var digitsOnly = new string(phoneNumber.Where(char.IsDigit).ToArray());

        // Remove country code prefixes for comparison (keep last 10 digits if longer)
        if (digitsOnly.StartsWith("1") && digitsOnly.Length == 11)
        {
            // char.IsDigit keeps any Unicode decimal digit, not just ASCII. Only the first
            // matching branch runs, so at most one prefix is stripped; an 11-digit number starting
            // with 1 loses that digit, so "15551234567" becomes "5551234567".
            digitsOnly = digitsOnly.Substring(1); // US/Canada country code
        }
        else if (digitsOnly.StartsWith("44") && digitsOnly.Length > 10)
        {
            // The 44 and 61 prefixes are stripped only when more than 10 digits remain, so a
            // 10-digit number that starts with 44 is left as it is.
            digitsOnly = digitsOnly.Substring(2); // UK country code
        }
        else if (digitsOnly.StartsWith("61") && digitsOnly.Length > 10)
        {
            digitsOnly = digitsOnly.Substring(2); // Australia country code
        }
        else if (digitsOnly.StartsWith("00"))
        {
            // "00442079460000" loses only the "00", giving "442079460000", because the 44 branch
            // is not revisited; the final last-10 step then yields "2079460000", which is the same
            // as the +44 form.
            digitsOnly = digitsOnly.Substring(2); // International prefix 00
        }
        else if (digitsOnly.StartsWith("0") && digitsOnly.Length >= 10)
        {
            // A leading 0 is dropped only from numbers with at least 10 digits, and any result
            // still longer than 10 digits is cut to its last 10, so shorter numbers such as
            // extensions pass through with only their formatting removed.
            digitsOnly = digitsOnly.Substring(1); // Remove leading 0 for local format
        }

        // Return last 10 digits for comparison (handles local/international variations)
        return digitsOnly.Length > 10 ? digitsOnly.Substring(digitsOnly.Length - 10) : digitsOnly;
    }
}
