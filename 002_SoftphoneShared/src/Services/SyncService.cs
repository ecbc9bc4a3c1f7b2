/*
 * Keeps a local EF Core cache of contacts, call history and voicemails in step with the remote API
 * for the user's default extension. Each sync method gets the extension from the token manager and
 * fetches data through the API client. It then opens a fresh database context through OpenDbAsync,
 * which waits for initialization first, and merges the results into tracked entities before a
 * single SaveChangesAsync. After that save succeeds, the time taken before the merge is written to
 * the Settings table under a per-type key, and call history reads it back as the start date of its
 * next fetch. Sync methods catch exceptions and report them in a SyncResult, while
 * ClearAllDataAsync logs and rethrows.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using Softphone.Shared.Data;
using Softphone.Shared.Data.Entities;
using Softphone.Shared.Models.Api;
using Softphone.Shared.Services.Interfaces;

namespace Softphone.Shared.Services
{
    /// <summary>
    /// Holds no mutable state besides the injected services, and every database operation creates
    /// and disposes its own context, so calls share results only through the database.
    /// </summary>
    public class SyncService : ISyncService
    {
        private readonly IDbContextFactory<LocalDbContext> _dbContextFactory;
        private readonly IDbInitializationService _dbInitializationService;
        private readonly IApiClient _apiClient;
        private readonly ITokenManager _tokenManager;
        private readonly ILogger<SyncService> _logger;

        // Setting keys for tracking sync times
        private const string ContactsSyncKey = "sync:contacts:last";
        /// <summary>
        /// These keys name rows in the Settings table whose Value holds a round-trip ("O")
        /// timestamp written by SetLastSyncTimeAsync. Only the call history key is read back in
        /// this class, to pick the start date of the next fetch, and ClearAllDataAsync deletes all
        /// of them with the rest of the settings.
        /// </summary>
        private const string CallHistorySyncKey = "sync:callhistory:last";
        private const string VoicemailsSyncKey = "sync:voicemails:last";

        public SyncService(
            IDbContextFactory<LocalDbContext> dbContextFactory,
            IDbInitializationService dbInitializationService,
            IApiClient apiClient,
            ITokenManager tokenManager,
            ILogger<SyncService> logger)
        {
            _dbContextFactory = dbContextFactory;
            _dbInitializationService = dbInitializationService;
            _apiClient = apiClient;
            _tokenManager = tokenManager;
            _logger = logger;
        }

        /// <summary>
        /// Ensures the DB is initialized/migrated before any sync queries run.
        /// </summary>
        private async Task<LocalDbContext> OpenDbAsync(CancellationToken cancellationToken = default)
        {
            // Initialization is awaited before each context is created, so no query runs against a
            // schema that has not been set up. The caller owns the returned context and must
            // dispose it, which every caller here does with await using.
            await _dbInitializationService.EnsureInitializedAsync();
            return await _dbContextFactory.CreateDbContextAsync(cancellationToken);
        }

        /// <summary>
        /// Resolves the default extension ID the authenticated user can act on.
        /// Returns null if the user has no extensions (caller should skip sync).
        /// </summary>
        private async Task<Guid?> ResolveDefaultExtensionAsync()
        {
            var extensionId = await _tokenManager.GetDefaultExtensionIdAsync();
            if (extensionId == null)
            {
                _logger.LogWarning("Sync skipped: no default extension available");
            }
            // Callers treat a null result as a successful sync with all counts at zero, so a user
            // without an extension sees no error and the cache is left untouched.
            return extensionId;
        }

        public async Task<SyncResult> SyncAllAsync(CancellationToken cancellationToken = default)
        {
            _logger.LogInformation("Starting full sync of all data types");

            // The result starts as a success and only a failing step clears it, so the added,
            // updated and deleted totals are still summed when one type fails.
            var result = new SyncResult { Success = true };

            try
            {
                // Sync call history
                var callHistoryResult = await SyncCallHistoryAsync(cancellationToken: cancellationToken);
                // The full sync covers call history and voicemails only; contacts are synced only
                // through SyncContactsAsync. Call history is given no since date, so its start
                // comes from the stored timestamp.
                result.ItemsAdded += callHistoryResult.ItemsAdded;
                result.ItemsUpdated += callHistoryResult.ItemsUpdated;
                result.ItemsDeleted += callHistoryResult.ItemsDeleted;
                if (!callHistoryResult.Success)
                {
                    result.Success = false;
                    // Call history runs first, so its message is assigned outright. The voicemail
                    // step below uses ??= so that when both fail, the first error message is kept.
                    result.ErrorMessage = callHistoryResult.ErrorMessage;
                }

                // Sync voicemails via API
                var voicemailsResult = await SyncVoicemailsAsync(cancellationToken);
                result.ItemsAdded += voicemailsResult.ItemsAdded;
                result.ItemsUpdated += voicemailsResult.ItemsUpdated;
                result.ItemsDeleted += voicemailsResult.ItemsDeleted;
                if (!voicemailsResult.Success)
                {
                    result.Success = false;
                    result.ErrorMessage ??= voicemailsResult.ErrorMessage;
                }

                _logger.LogInformation("Full sync completed. Added: {Added}, Updated: {Updated}, Deleted: {Deleted}",
                    result.ItemsAdded, result.ItemsUpdated, result.ItemsDeleted);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error during full sync");
                // Each sub-sync catches its own exceptions and returns them as a failed result, so
                // this handler sees only what is thrown outside those handlers.
                result.Success = false;
                result.ErrorMessage = ex.Message;
            }

            return result;
        }

        public async Task<SyncResult> SyncContactsAsync(CancellationToken cancellationToken = default)
        {
            _logger.LogInformation("Syncing contacts from API");

            var result = new SyncResult();

            try
            {
                var extensionId = await ResolveDefaultExtensionAsync();
                if (extensionId == null)
                {
                    // A missing extension is reported as success with zero counts, and the
                    // database is never opened.
                    result.Success = true;
                    return result;
                }

                // Fetch contacts from API
                var apiContacts = await _apiClient.GetContactsAsync(extensionId.Value, cancellationToken);

                // A null response or a null list returns before the database is opened, leaving
                // cached contacts as they are. An empty list, by contrast, continues and removes
                // every cached contact below.
                if (apiContacts?.Contacts == null)
                {
                    _logger.LogWarning("No contacts returned from API");
                    result.Success = true;
                    return result;
                }

                // One timestamp is taken before merging, so every row touched in this run and the
                // stored sync key carry the same value.
                var syncTime = DateTime.UtcNow;

                await using var dbContext = await OpenDbAsync(cancellationToken);

                // Get existing contacts
                var existingContacts = await dbContext.Contacts.ToListAsync(cancellationToken);

                // Process API contacts
                foreach (var apiContact in apiContacts.Contacts)
                {
                    // Matching is by Id against the list loaded once before the loop, so no query
                    // runs per contact.
                    var existing = existingContacts.FirstOrDefault(c => c.Id == apiContact.Id);

                    // A new row gets Extension only when the API type is exactly "Extension",
                    // taking the Reference value; for any other type it stays null.
                    if (existing == null)
                    {
                        // New contact
                        var newContact = new CachedContact
                        {
                            Id = apiContact.Id,
                            DisplayName = apiContact.DisplayName,
                            Number = apiContact.Number,
                            Extension = apiContact.Type == "Extension" ? apiContact.Reference : null,
                            Email = apiContact.Email,
                            PhoneSystemId = apiContact.PhoneSystemId,
                            Reference = apiContact.Reference,
                            LastSynced = syncTime
                        };
                        dbContext.Contacts.Add(newContact);
                        result.ItemsAdded++;
                    }
                    else
                    {
                        // Update existing contact if changed
                        var hasChanges = false;

                        // Only DisplayName, Number and Email are compared and copied, so API
                        // changes to Extension, PhoneSystemId or Reference do not reach an
                        // existing row. LastSynced and ItemsUpdated move only when at least one of
                        // the three differs.
                        if (existing.DisplayName != apiContact.DisplayName)
                        {
                            existing.DisplayName = apiContact.DisplayName;
                            hasChanges = true;
                        }
                        if (existing.Number != apiContact.Number)
                        {
                            existing.Number = apiContact.Number;
                            hasChanges = true;
                        }
                        if (existing.Email != apiContact.Email)
                        {
                            existing.Email = apiContact.Email;
                            hasChanges = true;
                        }

                        if (hasChanges)
                        {
                            existing.LastSynced = syncTime;
                            result.ItemsUpdated++;
                        }
                    }
                }

                // Remove contacts not in API response
                var apiContactIds = apiContacts.Contacts.Select(c => c.Id).ToHashSet();
                // Any cached contact whose Id is absent from this response is deleted. For
                // example, 5 cached and 3 returned with 2 matching Ids gives 1 added and 3
                // deleted.
                var contactsToRemove = existingContacts.Where(c => !apiContactIds.Contains(c.Id)).ToList();
                
                if (contactsToRemove.Any())
                {
                    dbContext.Contacts.RemoveRange(contactsToRemove);
                    result.ItemsDeleted = contactsToRemove.Count;
                }

                // Adds, updates and removals are saved together in this one call. If it throws,
                // the catch reports failure and the timestamp below is not written.
                await dbContext.SaveChangesAsync(cancellationToken);

                // Update sync timestamp
                await SetLastSyncTimeAsync(ContactsSyncKey, syncTime);

                result.Success = true;
                _logger.LogInformation("Contacts sync completed. Added: {Added}, Updated: {Updated}, Deleted: {Deleted}",
                    result.ItemsAdded, result.ItemsUpdated, result.ItemsDeleted);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error syncing contacts");
                result.Success = false;
                result.ErrorMessage = ex.Message;
            }

            return result;
        }

        public async Task<SyncResult> SyncCallHistoryAsync(DateTime? since = null, CancellationToken cancellationToken = default)
        {
            _logger.LogInformation("Syncing call history from API");

            var result = new SyncResult();

            try
            {
                var extensionId = await ResolveDefaultExtensionAsync();
                if (extensionId == null)
                {
                    result.Success = true;
                    return result;
                }

                // Use last sync time if no start date provided
                var startDate = since ?? await GetLastSyncTimeAsync(CallHistorySyncKey);

                // Fetch call history from API with pagination
                var page = 1;
                // Without a since argument the stored timestamp is used. If no row exists or its
                // value does not parse, startDate is null and is passed to the API as null. Pages
                // are requested 100 records at a time.
                var pageSize = 100;
                var hasMore = true;
                // syncTime is read before the first page is requested, so the next incremental run
                // starts from when this run began, not when it finished.
                var syncTime = DateTime.UtcNow;

                await using var dbContext = await OpenDbAsync(cancellationToken);

                // The token is checked before each page request, and it is also passed to each API
                // call and database query.
                while (hasMore && !cancellationToken.IsCancellationRequested)
                {
                    var apiCallHistory = await _apiClient.GetCallHistoryAsync(
                        extensionId.Value,
                        startDate: startDate,
                        page: page,
                        pageSize: pageSize,
                        cancellationToken: cancellationToken);

                    // A null or empty page ends the loop, even if the previous page reported that
                    // more would follow.
                    if (apiCallHistory?.Calls == null || !apiCallHistory.Calls.Any())
                    {
                        hasMore = false;
                        break;
                    }

                    // Process API call history
                    foreach (var apiCall in apiCallHistory.Calls)
                    {
                        // Each call record is looked up by CallId with its own database query,
                        // unlike contacts and voicemails, which are matched against a list in
                        // memory.
                        var existing = await dbContext.CallHistory
                            .FirstOrDefaultAsync(c => c.CallId == apiCall.CallId, cancellationToken);

                        if (existing == null)
                        {
                            // New call record - API already provides DisplayNames!
                            var newCall = new CachedCallHistory
                            {
                                CallId = apiCall.CallId,
                                // The portal's call id, which its detail, transcript and recording
                                // paths take, and the extension whose history this is.
                                SystemCallId = apiCall.CallId,
                                AccountId = extensionId.Value,
                                Direction = apiCall.Direction,
                                FromNumber = apiCall.FromNumber,
                                ToNumber = apiCall.ToNumber,
                                FromDisplayName = apiCall.FromDisplayName,  // From API - already resolved
                                ToDisplayName = apiCall.ToDisplayName,      // From API - already resolved
                                StartTime = apiCall.StartTime,
                                EndTime = apiCall.EndTime,
                                DurationSeconds = apiCall.DurationSeconds,
                                Disposition = apiCall.Disposition,
                                RecordingUrl = null, // Not in summary API, fetch if needed
                                LastSynced = syncTime
                            };
                            // ItemsAdded counts records staged here; nothing reaches the database
                            // until the single save after the last page.
                            dbContext.CallHistory.Add(newCall);
                            result.ItemsAdded++;
                        }
                        else
                        {
                            // Update existing record (call may have completed/ended since last sync)
                            existing.EndTime = apiCall.EndTime;
                            // An existing record counts as updated on every run whether or not any
                            // field changed, unlike contacts and voicemails. Its numbers,
                            // direction and start time are never rewritten, and only the end,
                            // duration, disposition, display names and LastSynced are refreshed.
                            existing.DurationSeconds = apiCall.DurationSeconds;
                            existing.Disposition = apiCall.Disposition;
                            existing.FromDisplayName = apiCall.FromDisplayName;  // Update from API
                            existing.ToDisplayName = apiCall.ToDisplayName;      // Update from API
                            existing.LastSynced = syncTime;
                            result.ItemsUpdated++;
                        }
                    }

                    // Check if there are more pages
                    hasMore = apiCallHistory.Pagination.HasNext;
                    // HasNext from the page just processed decides whether the next page number is
                    // requested. For example, three full pages where the third reports no next
                    // page make three requests, with page ending at 4.
                    page++;
                }

                // All pages are saved in one call. A failure on any page or during the save
                // therefore leaves both the data and the stored timestamp as they were, because
                // the staged entities are discarded with the context.
                await dbContext.SaveChangesAsync(cancellationToken);

                // Update sync timestamp
                await SetLastSyncTimeAsync(CallHistorySyncKey, syncTime);

                result.Success = true;
                _logger.LogInformation("Call history sync completed. Added: {Added}, Updated: {Updated}",
                    result.ItemsAdded, result.ItemsUpdated);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error syncing call history");
                result.Success = false;
                result.ErrorMessage = ex.Message;
            }

            return result;
        }

        public async Task<SyncResult> SyncVoicemailsAsync(CancellationToken cancellationToken = default)
        {
            _logger.LogInformation("Syncing voicemails from API");

            var result = new SyncResult();

            try
            {
                var extensionId = await ResolveDefaultExtensionAsync();
                if (extensionId == null)
                {
                    result.Success = true;
                    return result;
                }

                // First, get list of voicemail boxes
                var voicemailBoxes = await _apiClient.GetVoicemailBoxesAsync(extensionId.Value, cancellationToken);

                // With no boxes, the method returns before the database is opened, so no cached
                // voicemail is removed in that case.
                if (voicemailBoxes == null || !voicemailBoxes.Any())
                {
                    _logger.LogWarning("No voicemail boxes returned from API");
                    result.Success = true;
                    return result;
                }

                var syncTime = DateTime.UtcNow;

                await using var dbContext = await OpenDbAsync(cancellationToken);

                var existingVoicemails = await dbContext.Voicemails.ToListAsync(cancellationToken);
                // Ids from every box are gathered here, and nothing is deleted until all boxes
                // have been read, so an item is kept if it appears in any box.
                var allApiVoicemailIds = new HashSet<Guid>();

                // Sync items from each voicemail box
                foreach (var box in voicemailBoxes)
                {
                    // Fetch voicemail items for this box
                    var apiVoicemails = await _apiClient.GetVoicemailItemsAsync(
                        extensionId.Value,
                        box.VoicemailId,
                        limit: 100,
                        cancellationToken: cancellationToken);

                    // Each box is asked for at most 100 items, with no paging. A box that returns
                    // nothing is skipped, and its cached items, whose Ids never enter the set, are
                    // removed below.
                    if (apiVoicemails == null || !apiVoicemails.Any())
                    {
                        continue;
                    }

                    // Process API voicemails
                    foreach (var apiVoicemail in apiVoicemails)
                    {
                        allApiVoicemailIds.Add(apiVoicemail.Id);

                        // Items are matched on VoicemailItemId against the list loaded once. The
                        // box Id stored on a new row comes from the item itself, not from the
                        // loop's box.
                        var existing = existingVoicemails.FirstOrDefault(v => v.VoicemailItemId == apiVoicemail.Id);

                        if (existing == null)
                        {
                            // New voicemail
                            var newVoicemail = new CachedVoicemail
                            {
                                VoicemailItemId = apiVoicemail.Id,
                                VoicemailBoxId = apiVoicemail.VoicemailId,
                                CallerNumber = apiVoicemail.CallerId,
                                DurationSeconds = apiVoicemail.DurationSeconds,
                                ReceivedDate = apiVoicemail.RecordedAt,
                                IsRead = apiVoicemail.IsRead,
                                Transcription = apiVoicemail.Transcription,
                                LastSynced = syncTime
                            };
                            dbContext.Voicemails.Add(newVoicemail);
                            result.ItemsAdded++;
                        }
                        else
                        {
                            // Update existing voicemail if changed
                            var hasChanges = false;

                            // Only read state and transcription are compared, so the caller
                            // number, duration and received date of an existing row stay as first
                            // cached.
                            if (existing.IsRead != apiVoicemail.IsRead)
                            {
                                existing.IsRead = apiVoicemail.IsRead;
                                hasChanges = true;
                            }
                            if (existing.Transcription != apiVoicemail.Transcription)
                            {
                                existing.Transcription = apiVoicemail.Transcription;
                                hasChanges = true;
                            }

                            if (hasChanges)
                            {
                                existing.LastSynced = syncTime;
                                result.ItemsUpdated++;
                            }
                        }
                    }
                }

                // Remove voicemails not in API response
                var voicemailsToRemove = existingVoicemails.Where(v => !allApiVoicemailIds.Contains(v.VoicemailItemId)).ToList();
                
                // The deleted count is the number of cached items whose Id appeared in no box's
                // response.
                if (voicemailsToRemove.Any())
                {
                    dbContext.Voicemails.RemoveRange(voicemailsToRemove);
                    result.ItemsDeleted = voicemailsToRemove.Count;
                }

                // The save runs before the timestamp is written, so a failed save leaves the
                // previous sync time in place.
                await dbContext.SaveChangesAsync(cancellationToken);

                // Update sync timestamp
                await SetLastSyncTimeAsync(VoicemailsSyncKey, syncTime);

                result.Success = true;
                _logger.LogInformation("Voicemails sync completed. Added: {Added}, Updated: {Updated}, Deleted: {Deleted}",
                    result.ItemsAdded, result.ItemsUpdated, result.ItemsDeleted);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error syncing voicemails");
                result.Success = false;
                result.ErrorMessage = ex.Message;
            }

            return result;
        }

        /// <summary>
        /// Takes a Settings key, normally one of the constants above. A missing row or a value that
        /// DateTime.TryParse rejects yields null, which call history passes on as having no start
        /// date.
        /// </summary>
        public async Task<DateTime?> GetLastSyncTimeAsync(string dataType)
        {
            await using var dbContext = await OpenDbAsync();

            var setting = await dbContext.Settings
                .FirstOrDefaultAsync(s => s.Key == dataType);

            if (setting != null && DateTime.TryParse(setting.Value, out var syncTime))
            {
                return syncTime;
            }

            return null;
        }

        /// <summary>
        /// Upserts the Settings row for the key with its own context and save, separate from the
        /// data save that precedes it. The "O" format writes the round-trip ISO 8601 form that
        /// GetLastSyncTimeAsync parses back.
        /// </summary>
        private async Task SetLastSyncTimeAsync(string key, DateTime syncTime)
        {
            await using var dbContext = await OpenDbAsync();

            var setting = await dbContext.Settings.FirstOrDefaultAsync(s => s.Key == key);

            if (setting == null)
            {
                setting = new LocalSetting
                {
                    Key = key,
                    Value = syncTime.ToString("O")
                };
                dbContext.Settings.Add(setting);
            }
            else
            {
                setting.Value = syncTime.ToString("O");
            }

            await dbContext.SaveChangesAsync();
        }

        public async Task ClearAllDataAsync()
        {
            _logger.LogInformation("Clearing all local data");

            try
            {
                // Every row of the four tables is loaded into memory and marked for removal, and
                // all of them are deleted by a single SaveChangesAsync call.
                await using var dbContext = await OpenDbAsync();

                // Clear all cached data
                var contacts = await dbContext.Contacts.ToListAsync();
                dbContext.Contacts.RemoveRange(contacts);

                var callHistory = await dbContext.CallHistory.ToListAsync();
                dbContext.CallHistory.RemoveRange(callHistory);

                var voicemails = await dbContext.Voicemails.ToListAsync();
                dbContext.Voicemails.RemoveRange(voicemails);

                // Clear all settings (including sync timestamps)
                var settings = await dbContext.Settings.ToListAsync();
                // Removing all settings also drops the sync timestamps, so the next call history
                // sync without a since date requests with a null start date.
                dbContext.Settings.RemoveRange(settings);

                await dbContext.SaveChangesAsync();

                _logger.LogInformation("All local data cleared successfully");
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error clearing local data");
                // Unlike the sync methods, which report errors in their result, this method logs
                // the error and rethrows so the caller sees the failure.
                throw;
            }
        }
    }
}
