/*
 * Keeps a local SQLite cache of internal address books and their contacts, filled from the API
 * through whichever authenticated extension lists each book. SyncAsync gathers directories for
 * each extension and pages through each book's entries. It then replaces both cache tables and the
 * last-sync setting in one transaction. The read methods return cached rows sorted by name. The
 * add, update and delete methods look up the cached book to find its granting extension, call the
 * API through it, and then copy the server's answer into the cache.
 */
using System.Globalization;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using Softphone.Shared.Data;
using Softphone.Shared.Data.Entities;
using Softphone.Shared.Services.Interfaces;

namespace Softphone.Shared.Services;

/// <summary>
/// Syncs internal address books from the API (through a SIP account's extension
/// credentials) and exposes the local cache of their contacts.
/// </summary>
public class SharedAddressBookService : ISharedAddressBookService
{
    /// <summary>
    /// Non-forced syncs that start less than five minutes after the recorded last sync are skipped.
    /// </summary>
    private static readonly TimeSpan MinSyncInterval = TimeSpan.FromMinutes(5);
    /// <summary>
    /// Static, so every instance of this service shares it; with a count of one, at most one sync
    /// runs at a time.
    /// </summary>
    private static readonly SemaphoreSlim _syncLock = new(1, 1);
    /// <summary>
    /// Key of the Settings row holding the last sync time as a round-trip ("o") formatted UTC
    /// string.
    /// </summary>
    private const string LastSyncSettingKey = "sync:addressbooks:last";
    /// <summary>
    /// Compared case-insensitively against each directory's type during sync.
    /// </summary>
    private const string InternalDirectoryType = "Internal";

    private readonly IDbContextFactory<LocalDbContext> _dbContextFactory;
    private readonly IDbInitializationService _dbInitializationService;
    private readonly IApiClient _apiClient;
    private readonly ITokenManager _tokenManager;
    private readonly ISipAccountService _sipAccountService;
    private readonly ILogger<SharedAddressBookService> _logger;

    public SharedAddressBookService(
        IDbContextFactory<LocalDbContext> dbContextFactory,
        IDbInitializationService dbInitializationService,
        IApiClient apiClient,
        ITokenManager tokenManager,
        ISipAccountService sipAccountService,
        ILogger<SharedAddressBookService> logger)
    {
        _dbContextFactory = dbContextFactory;
        _dbInitializationService = dbInitializationService;
        _apiClient = apiClient;
        _tokenManager = tokenManager;
        _sipAccountService = sipAccountService;
        _logger = logger;
    }

    /// <summary>
    /// Runs database initialization before creating the context; each caller owns the returned
    /// context and disposes it with await using.
    /// </summary>
    private async Task<LocalDbContext> OpenDbAsync(CancellationToken cancellationToken = default)
    {
        await _dbInitializationService.EnsureInitializedAsync();
        return await _dbContextFactory.CreateDbContextAsync(cancellationToken);
    }

    // --- Cache reads ---

    public async Task<List<CachedAddressBook>> GetAddressBooksAsync(CancellationToken cancellationToken = default)
    {
        try
        {
            await using var db = await OpenDbAsync(cancellationToken);
            return await db.AddressBooks.OrderBy(b => b.Name).ToListAsync(cancellationToken);
        }
        catch (Microsoft.Data.Sqlite.SqliteException ex) when (ex.SqliteErrorCode == 1)
        {
            return []; // table missing because the DB was initialized before this release
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error reading cached address books");
            return [];
        }
    }

    /// <summary>
    /// A null directoryIds means no filter; a non-null collection limits results to contacts in
    /// those directories.
    /// </summary>
    public async Task<List<CachedAddressBookContact>> GetContactsAsync(
        IReadOnlyCollection<Guid>? directoryIds = null, CancellationToken cancellationToken = default)
    {
        try
        {
            await using var db = await OpenDbAsync(cancellationToken);

            var query = db.AddressBookContacts.AsQueryable();
            if (directoryIds != null)
            {
                // An empty filter returns no contacts without opening a query, rather than being
                // treated like null (all contacts).
                if (directoryIds.Count == 0)
                    return [];
                query = query.Where(c => directoryIds.Contains(c.DirectoryId));
            }

            return await query.OrderBy(c => c.Name).ToListAsync(cancellationToken);
        }
        catch (Microsoft.Data.Sqlite.SqliteException ex) when (ex.SqliteErrorCode == 1)
        {
            // Same missing-table case as GetAddressBooksAsync: an empty list rather than an error.
            return [];
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error reading cached address book contacts");
            return [];
        }
    }

    public async Task<List<CachedAddressBookContact>> GetContactsForPhoneSystemAsync(
        Guid phoneSystemId, CancellationToken cancellationToken = default)
    {
        try
        {
            await using var db = await OpenDbAsync(cancellationToken);
            // PhoneSystemId is copied from the book onto each contact, so this filter needs no
            // join.
            return await db.AddressBookContacts
                .Where(c => c.PhoneSystemId == phoneSystemId)
                .OrderBy(c => c.Name)
                .ToListAsync(cancellationToken);
        }
        catch (Microsoft.Data.Sqlite.SqliteException ex) when (ex.SqliteErrorCode == 1)
        {
            return [];
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error reading cached contacts for phone system {PhoneSystemId}", phoneSystemId);
            return [];
        }
    }

    // --- Sync ---

    public async Task<int> SyncAsync(bool forceRefresh = false, CancellationToken cancellationToken = default)
    {
        // A zero timeout makes this a try-acquire: a second concurrent caller gets 0 at once
        // instead of queueing. It sits outside the try so the finally block only releases a lock
        // this call actually holds.
        if (!await _syncLock.WaitAsync(TimeSpan.Zero, cancellationToken))
        {
            _logger.LogDebug("Address book sync already in progress — skipping concurrent call");
            return 0;
        }

        try
        {
            var extensionIds = await _tokenManager.GetAuthenticatedExtensionsAsync();
            // A null or empty list both lead to an attempt to authenticate the enabled SIP
            // accounts.
            if (extensionIds is not { Count: > 0 })
            {
                extensionIds = await EnsureExtensionsAuthenticatedAsync();
                if (extensionIds.Count == 0)
                {
                    _logger.LogDebug("No authenticated extensions — skipping address book sync");
                    return 0;
                }
            }

            // Example: with a last sync at 10:00 UTC, a call at 10:03 is skipped (3 < 5 minutes)
            // and a call at 10:06 proceeds. A missing or unparseable timestamp never skips, and
            // forceRefresh bypasses the check.
            if (!forceRefresh)
            {
                var lastSync = await GetLastSyncTimeAsync(cancellationToken);
                if (lastSync.HasValue && DateTime.UtcNow - lastSync.Value < MinSyncInterval)
                {
                    _logger.LogDebug("Address books synced recently — skipping");
                    return 0;
                }
            }

            // Discover books across every authenticated extension, deduping by directory id.
            // Each book is fetched through the extension that granted access to it.
            var books = new Dictionary<Guid, CachedAddressBook>();
            // Maps each directory to the extension whose listing added it, so its entries are
            // fetched with that extension's access.
            var grantingExtensionByDirectory = new Dictionary<Guid, Guid>();
            // One timestamp is shared by every book, every contact and the stored last-sync
            // setting, so they all agree.
            var now = DateTime.UtcNow;

            foreach (var extensionId in extensionIds)
            {
                var directories = await _apiClient.GetDirectoriesAsync(extensionId, cancellationToken);
                // A null response or a null directory list skips only this extension.
                if (directories?.Directories == null) continue;

                foreach (var dir in directories.Directories)
                {
                    // Only internal books sync into the cache.
                    if (!string.Equals(dir.DirectoryType, InternalDirectoryType, StringComparison.OrdinalIgnoreCase))
                        continue;
                    // The first extension to list a directory wins. If extensions A and B both
                    // list directory D, A (earlier in extensionIds) becomes its granting
                    // extension.
                    if (books.ContainsKey(dir.DirectoryId)) continue;

                    books[dir.DirectoryId] = new CachedAddressBook
                    {
                        DirectoryId = dir.DirectoryId,
                        Name = dir.DirectoryName,
                        DirectoryType = dir.DirectoryType,
                        PhoneSystemId = dir.PhoneSystemId,
                        PhoneSystemName = dir.PhoneSystemName,
                        GrantingExtensionId = extensionId,
                        LastSynced = now
                    };
                    grantingExtensionByDirectory[dir.DirectoryId] = extensionId;
                }
            }

            var contacts = new List<CachedAddressBookContact>();
            foreach (var book in books.Values)
            {
                var extensionId = grantingExtensionByDirectory[book.DirectoryId];
                // Pulls every page of entries. An exception here aborts the whole sync before the
                // cache is touched.
                var entries = await FetchAllEntriesAsync(extensionId, book.DirectoryId, cancellationToken);

                foreach (var entry in entries)
                {
                    // Prefers the entry's Id and falls back to ExtensionId. For example, an entry
                    // with a null Id and ExtensionId X is cached under EntryId X; entries with
                    // neither are dropped.
                    var entryId = entry.Id ?? entry.ExtensionId ?? Guid.Empty;
                    if (entryId == Guid.Empty) continue;

                    contacts.Add(new CachedAddressBookContact
                    {
                        DirectoryId = book.DirectoryId,
                        EntryId = entryId,
                        EntryType = entry.EntryType,
                        Name = entry.Name,
                        Number = entry.Number,
                        PhoneSystemId = book.PhoneSystemId,
                        DirectoryName = book.Name,
                        LastSynced = now
                    });
                }
            }

            // The database is opened only after all API fetches have finished, so a failed fetch
            // leaves the existing cache untouched.
            await using var db = await OpenDbAsync(cancellationToken);
            await using var transaction = await db.Database.BeginTransactionAsync(cancellationToken);
            // ExecuteDeleteAsync runs immediately inside the transaction rather than being staged.
            // If any later step throws before CommitAsync, disposing the uncommitted transaction
            // rolls these deletes back.
            await db.AddressBookContacts.ExecuteDeleteAsync(cancellationToken);
            await db.AddressBooks.ExecuteDeleteAsync(cancellationToken);

            await db.AddressBooks.AddRangeAsync(books.Values, cancellationToken);
            await db.AddressBookContacts.AddRangeAsync(contacts, cancellationToken);
            // The setting is staged in the same SaveChanges, so the last-sync time only advances
            // when the new data commits.
            await SetLastSyncTimeAsync(db, now, cancellationToken);
            await db.SaveChangesAsync(cancellationToken);
            await transaction.CommitAsync(cancellationToken);

            _logger.LogInformation("Synced {BookCount} address books with {ContactCount} contacts",
                books.Count, contacts.Count);
            // Returns the number of contacts written. Skipped, concurrent and failed syncs also
            // return 0, so callers cannot tell those apart from an empty result.
            return contacts.Count;
        }
        catch (Exception ex)
        {
            // Cancellation lands here too, since OperationCanceledException is an Exception, and
            // the method returns 0.
            _logger.LogError(ex, "Error syncing shared address books — keeping existing cache");
            return 0;
        }
        finally
        {
            _syncLock.Release();
        }
    }

    /// <summary>
    /// Returns null when the setting is absent, unparseable or unreadable; SyncAsync treats null as
    /// never synced.
    /// </summary>
    public async Task<DateTime?> GetLastSyncTimeAsync(CancellationToken cancellationToken = default)
    {
        try
        {
            await using var db = await OpenDbAsync(cancellationToken);
            var setting = await db.Settings.FirstOrDefaultAsync(s => s.Key == LastSyncSettingKey, cancellationToken);
            // RoundtripKind keeps the UTC kind written by the "o" format, so SyncAsync's
            // subtraction from DateTime.UtcNow compares like with like.
            if (setting != null && DateTime.TryParse(setting.Value, null, DateTimeStyles.RoundtripKind, out var time))
                return time;
        }
        catch { }
        return null;
    }

    // --- Contact editing ---

    public async Task<CachedAddressBookContact?> AddContactAsync(
        Guid directoryId, string name, string number, CancellationToken cancellationToken = default)
    {
        try
        {
            await using var db = await OpenDbAsync(cancellationToken);
            // The book must already be cached because it supplies GrantingExtensionId, so contacts
            // can only be added to books seen by a previous sync.
            var book = await db.AddressBooks.FirstOrDefaultAsync(b => b.DirectoryId == directoryId, cancellationToken);
            if (book == null)
            {
                _logger.LogWarning("Cannot add contact — address book {DirectoryId} not in cache", directoryId);
                return null;
            }

            var created = await _apiClient.CreateDirectoryContactAsync(book.GrantingExtensionId, directoryId,
                new DataModels.ApiModels.Directories.CreateStaticContactRequest
                {
                    Name = name,
                    Number = number
                }, cancellationToken);

            // A null response or a response without an Id returns null and leaves the cache
            // unchanged.
            if (created?.Id == null)
            {
                _logger.LogWarning("Add contact to {DirectoryId} returned no entry", directoryId);
                return null;
            }

            // Built from the values the server returned rather than from the name and number
            // passed in, so the cache matches what the server stored.
            var contact = new CachedAddressBookContact
            {
                DirectoryId = directoryId,
                EntryId = created.Id.Value,
                EntryType = created.EntryType,
                Name = created.Name,
                Number = created.Number,
                PhoneSystemId = book.PhoneSystemId,
                DirectoryName = book.Name,
                LastSynced = DateTime.UtcNow
            };

            // Only this row is added; the next full sync replaces it along with everything else.
            db.AddressBookContacts.Add(contact);
            await db.SaveChangesAsync(cancellationToken);

            _logger.LogInformation("Added contact {Name} to address book {DirectoryName}", name, book.Name);
            return contact;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error adding contact to address book {DirectoryId}", directoryId);
            return null;
        }
    }

    /// <summary>
    /// Like AddContactAsync, but it updates an existing entry and refreshes or creates its cached
    /// row.
    /// </summary>
    public async Task<CachedAddressBookContact?> UpdateContactAsync(
        Guid directoryId, Guid entryId, string name, string number, CancellationToken cancellationToken = default)
    {
        try
        {
            await using var db = await OpenDbAsync(cancellationToken);
            var book = await db.AddressBooks.FirstOrDefaultAsync(b => b.DirectoryId == directoryId, cancellationToken);
            if (book == null)
            {
                _logger.LogWarning("Cannot update contact — address book {DirectoryId} not in cache", directoryId);
                return null;
            }

            var cached = await db.AddressBookContacts.FirstOrDefaultAsync(
                c => c.DirectoryId == directoryId && c.EntryId == entryId, cancellationToken);
            // Only StaticContact entries may be edited. An entry missing from the cache passes
            // this check and is still sent to the server.
            if (cached != null && !string.Equals(cached.EntryType, "StaticContact", StringComparison.OrdinalIgnoreCase))
            {
                _logger.LogWarning("Refusing to edit non-static entry {EntryId} in {DirectoryId}", entryId, directoryId);
                return null;
            }

            var updated = await _apiClient.UpdateDirectoryContactAsync(book.GrantingExtensionId, directoryId, entryId,
                new DataModels.ApiModels.Directories.UpdateStaticContactRequest
                {
                    Name = name,
                    Number = number
                }, cancellationToken);

            if (updated?.Id == null)
            {
                _logger.LogWarning("Update contact {EntryId} in {DirectoryId} returned no entry", entryId, directoryId);
                return null;
            }

            // If the server accepted an update for an entry the cache did not have, a new row is
            // inserted under the Id the server returned.
            if (cached == null)
            {
                cached = new CachedAddressBookContact
                {
                    DirectoryId = directoryId,
                    EntryId = updated.Id.Value,
                    PhoneSystemId = book.PhoneSystemId,
                    DirectoryName = book.Name
                };
                db.AddressBookContacts.Add(cached);
            }

            // These values come from the server response, overwriting whatever the cached row
            // held.
            cached.EntryType = updated.EntryType;
            cached.Name = updated.Name;
            cached.Number = updated.Number;
            cached.LastSynced = DateTime.UtcNow;

            await db.SaveChangesAsync(cancellationToken);

            _logger.LogInformation("Updated contact {EntryId} in address book {DirectoryName}", entryId, book.Name);
            return cached;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error updating contact {EntryId} in address book {DirectoryId}", entryId, directoryId);
            return null;
        }
    }

    /// <summary>
    /// Returns the server's result; the local row is removed whenever it exists and passes the
    /// static-entry check.
    /// </summary>
    public async Task<bool> DeleteContactAsync(
        Guid directoryId, Guid entryId, CancellationToken cancellationToken = default)
    {
        try
        {
            await using var db = await OpenDbAsync(cancellationToken);
            var book = await db.AddressBooks.FirstOrDefaultAsync(b => b.DirectoryId == directoryId, cancellationToken);
            if (book == null)
            {
                _logger.LogWarning("Cannot delete contact — address book {DirectoryId} not in cache", directoryId);
                return false;
            }

            var cached = await db.AddressBookContacts.FirstOrDefaultAsync(
                c => c.DirectoryId == directoryId && c.EntryId == entryId, cancellationToken);
            // The same static-only rule as UpdateContactAsync, checked against the cached entry
            // type.
            if (cached != null && !string.Equals(cached.EntryType, "StaticContact", StringComparison.OrdinalIgnoreCase))
            {
                _logger.LogWarning("Refusing to delete non-static entry {EntryId} in {DirectoryId}", entryId, directoryId);
                return false;
            }

            var deleted = await _apiClient.DeleteDirectoryContactAsync(
                book.GrantingExtensionId, directoryId, entryId, cancellationToken);

            // A false result is only logged. The cached row is still removed below, so the cache
            // drops an entry the server reports it no longer has.
            if (!deleted)
                _logger.LogWarning("Delete contact {EntryId} in {DirectoryId} not found on server", entryId, directoryId);

            if (cached != null)
            {
                db.AddressBookContacts.Remove(cached);
                await db.SaveChangesAsync(cancellationToken);
            }

            // Logged whether or not the server found the entry.
            _logger.LogInformation("Deleted contact {EntryId} from address book {DirectoryName}", entryId, book.Name);
            return deleted;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error deleting contact {EntryId} from address book {DirectoryId}", entryId, directoryId);
            return false;
        }
    }

    // --- Helpers ---

    /// <summary>
    /// Returns the authenticated extension ids, authenticating enabled SIP accounts that are
    /// not marked off-net first when none are cached yet.
    /// </summary>
    private async Task<List<Guid>> EnsureExtensionsAuthenticatedAsync()
    {
        try
        {
            // IsOnNet != false also keeps accounts whose IsOnNet is null; only accounts explicitly
            // marked false are excluded.
            var accounts = (await _sipAccountService.GetAccountsAsync())
                .Where(a => a.IsEnabled && a.IsOnNet != false)
                .ToList();

            foreach (var account in accounts)
            {
                // A separate try for each account lets one failed authentication leave the rest to
                // proceed.
                try
                {
                    await _tokenManager.AuthenticateExtensionAsync(
                        account.Id, account.Username, account.Domain ?? string.Empty, account.Password);
                }
                catch (Exception ex)
                {
                    _logger.LogWarning(ex, "Failed to authenticate extension {ExtensionId} for address book sync", account.Id);
                }
            }
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "Error authenticating SIP accounts for address book sync");
        }

        // A null list from the token manager becomes an empty list, which SyncAsync treats as
        // nothing to sync.
        return await _tokenManager.GetAuthenticatedExtensionsAsync() ?? [];
    }

    /// <summary>
    /// Requests pages of 100 entries, starting at page 1, until the server returns an empty page or
    /// the last page is reached.
    /// </summary>
    private async Task<List<DataModels.ApiModels.Directories.DirectoryEntryDto>> FetchAllEntriesAsync(
        Guid extensionId, Guid directoryId, CancellationToken cancellationToken)
    {
        var all = new List<DataModels.ApiModels.Directories.DirectoryEntryDto>();
        var page = 1;

        while (true)
        {
            var result = await _apiClient.GetDirectoryEntriesAsync(extensionId, directoryId,
                new DataModels.ApiModels.Directories.DirectoryEntryQuery { Page = page, PageSize = 100 },
                cancellationToken);

            // A null result or an empty page ends paging, keeping whatever earlier pages returned.
            if (result == null || result.Entries.Count == 0)
                break;

            all.AddRange(result.Entries);

            // Example: with TotalPages 3, pages 1, 2 and 3 are requested and the loop stops after
            // page 3 because 3 >= 3. If TotalPages is 0 but entries came back, only page 1 is
            // read.
            if (page >= result.Pagination.TotalPages)
                break;

            page++;
        }

        return all;
    }

    /// <summary>
    /// Only stages the change on the given context; the caller's SaveChangesAsync and commit
    /// persist it.
    /// </summary>
    private static async Task SetLastSyncTimeAsync(LocalDbContext db, DateTime timestamp, CancellationToken cancellationToken)
    {
        // The round-trip "o" format is what GetLastSyncTimeAsync parses with RoundtripKind.
        var value = timestamp.ToString("o");
        var setting = await db.Settings.FirstOrDefaultAsync(s => s.Key == LastSyncSettingKey, cancellationToken);
        // Inserts the setting the first time and updates the same row afterwards, so only one row
        // exists for this key.
        if (setting == null)
            db.Settings.Add(new LocalSetting { Key = LastSyncSettingKey, Value = value });
        else
            setting.Value = value;
    }
}
