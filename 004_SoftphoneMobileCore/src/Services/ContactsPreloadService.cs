/*
 * Keeps a local SQLite table of device contacts in step with the phone's address book, and holds a
 * copy of that table in memory. Startup, explicit refresh and platform change notifications all
 * funnel into one sync routine, and a zero-wait semaphore makes overlapping triggers drop out
 * rather than queue. Each sync uses either a token-based change delta or a full re-read, writes
 * through a short-lived context from the factory, then reloads the in-memory list from SQLite. The
 * change-tracking token lives in the Settings table, and the change observer is registered once,
 * after the first successful sync.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using Softphone.Mobile.Core.Models;
using Contact = Softphone.Mobile.Core.Models.Contact;
using Softphone.Shared.Data;
using Softphone.Shared.Data.Entities;
using Softphone.Shared.Services.Interfaces;

namespace Softphone.Mobile.Core.Services
{
    /// <summary>
    /// Syncs device contacts into a local SQLite cache and exposes the cached list.
    ///
    /// Sync strategy (mobile):
    /// 1. Platforms that can report change deltas → incremental sync via
    ///    <see cref="IPlatformContactService.GetContactChangesAsync"/> keyed by the platform
    ///    contact-DB version.
    /// 2. Platforms without change reporting → full enumeration.
    /// 3. While connected, <see cref="IPlatformContactService.RegisterChangeObserver"/> keeps
    ///    the cache live: any platform contact change re-runs the sync (debounced).
    /// </summary>
    public class ContactsPreloadService : IContactsPreloadService, IDisposable
    {
        /// <summary>LocalSettings key holding the platform change-tracking sync token.</summary>
        private const string SyncTokenSettingKey = "sync:device-contacts:token";

        /// <summary>Quiet period between a platform change notification and the re-sync it triggers.</summary>
        private static readonly TimeSpan ObserverDebounce = TimeSpan.FromMilliseconds(1500);

        private readonly IContactsService _deviceContactsService;
        /// <summary>
        /// Optional. When null, every sync takes the full-enumeration path and no change observer
        /// is ever registered.
        /// </summary>
        private readonly IPlatformContactService? _platformContactService;
        private readonly IDbContextFactory<LocalDbContext> _dbContextFactory;
        private readonly IDbInitializationService _dbInitializationService;
        private readonly ILogger<ContactsPreloadService> _logger;
        /// <summary>
        /// Has one slot and is only taken with a zero timeout, so at most one sync runs at a time.
        /// </summary>
        private readonly SemaphoreSlim _syncLock = new(1, 1);

        /// <summary>
        /// Stays null until a sync first assigns it, and ClearCache sets it back to null. Each sync
        /// assigns a new list instead of changing the existing one.
        /// </summary>
        private List<Contact>? _cachedDeviceContacts;
        /// <summary>
        /// A non-null value means the observer is registered, which stops a second subscription.
        /// </summary>
        private IDisposable? _changeSubscription;
        /// <summary>
        /// Belongs to the latest pending debounce delay and is replaced on every notification.
        /// </summary>
        private CancellationTokenSource? _debounceCts;
        private bool _disposed;

        public bool AreDeviceContactsPreloaded => _cachedDeviceContacts != null;

        public ContactsPreloadService(
            IContactsService deviceContactsService,
            IDbContextFactory<LocalDbContext> dbContextFactory,
            IDbInitializationService dbInitializationService,
            ILogger<ContactsPreloadService> logger,
            IPlatformContactService? platformContactService = null)
        {
            _deviceContactsService = deviceContactsService;
            _platformContactService = platformContactService;
            _dbContextFactory = dbContextFactory;
            _dbInitializationService = dbInitializationService;
            _logger = logger;
        }

        /// <summary>
        /// Waits for database initialization on every call and returns a new context each time.
        /// Callers own that context and dispose it with await using.
        /// </summary>
        private async Task<LocalDbContext> OpenDbAsync()
        {
            await _dbInitializationService.EnsureInitializedAsync();
            return await _dbContextFactory.CreateDbContextAsync();
        }

        /// <summary>
        /// Returns at once and leaves the sync running detached. The continuation only logs: a
        /// fault is logged as a warning, and otherwise the in-memory count is logged, or 0 if the
        /// list is still null.
        /// </summary>
        public Task StartPreloadingAsync()
        {
            _logger.LogInformation("[CONTACTS-PRELOAD] Starting background contact preloading...");

            SyncDeviceContactsAsync()
                .ContinueWith(t =>
                {
                    if (t.IsFaulted)
                    {
                        _logger.LogWarning(t.Exception, "[CONTACTS-PRELOAD] Preloading completed with errors");
                    }
                    else
                    {
                        _logger.LogInformation(
                            "[CONTACTS-PRELOAD] Background preloading complete. Device: {DeviceCount}",
                            _cachedDeviceContacts?.Count ?? 0);
                    }
                });

            return Task.CompletedTask;
        }

        /// <summary>
        /// The flag only matters on the delta path, because full enumeration always rebuilds the
        /// table anyway.
        /// </summary>
        public Task RefreshDeviceContactsAsync(bool forceFullResync = false)
            => SyncDeviceContactsAsync(forceFullResync);

        /// <summary>
        /// Brings the SQLite cache up to date and reloads the in-memory copy.
        /// Concurrent triggers collapse to a single in-flight sync.
        /// </summary>
        private async Task SyncDeviceContactsAsync(bool forceFullResync = false)
        {
            // WaitAsync(0) returns false straight away if another sync holds the lock. A trigger
            // that arrives mid-sync is dropped, not run afterwards.
            if (!await _syncLock.WaitAsync(0))
            {
                _logger.LogDebug("[CONTACTS-PRELOAD] Sync already in flight — skipping concurrent trigger");
                return;
            }

            try
            {
                // Loads the existing SQLite rows first, so the in-memory list reflects earlier
                // runs even if permission is missing or the sync below fails.
                _cachedDeviceContacts = await GetCachedDeviceContactsAsync();

                // Without permission the database is left untouched and no observer is registered.
                if (!await _deviceContactsService.HasPermissionAsync())
                {
                    _logger.LogDebug("[CONTACTS-PRELOAD] Device contacts permission not granted, leaving cache intact");
                    return;
                }

                if (_platformContactService?.SupportsChangeTracking == true)
                {
                    await SyncViaDeltaAsync(forceFullResync);
                }
                else
                {
                    await SyncViaFullEnumerationAsync();
                }

                // Reloading after the write keeps the in-memory list identical to the committed
                // table.
                _cachedDeviceContacts = await GetCachedDeviceContactsAsync();
                EnsureChangeObserverRegistered();
            }
            catch (Exception ex)
            {
                // Errors are logged and swallowed, and the in-memory list keeps whatever the first
                // load produced.
                _logger.LogWarning(ex, "[CONTACTS-PRELOAD] Device contact sync failed");
            }
            finally
            {
                // Releasing in finally lets later triggers run after a failed sync.
                _syncLock.Release();
            }
        }

        /// <summary>
        /// Applies a change delta from the platform. Falls back to a full enumeration
        /// when there is no stored token yet, the stored token can no longer be validated,
        /// or <paramref name="forceFullResync"/> is set.
        /// </summary>
        private async Task SyncViaDeltaAsync(bool forceFullResync)
        {
            if (_platformContactService == null)
                return;

            // A forced resync passes a null token, exactly as if no token had been stored.
            var existingToken = forceFullResync ? null : await ReadTokenAsync();

            var delta = await _platformContactService.GetContactChangesAsync(existingToken);

            // No work and an unchanged token — the cache is already current.
            if (!delta.IsFullResync
                && delta.AddedOrUpdated.Count == 0
                && delta.DeletedPlatformContactIds.Count == 0
                && delta.NextSyncToken == existingToken)
            {
                _logger.LogDebug("[CONTACTS-PRELOAD] No contact changes since last sync");
                return;
            }

            // The context is only opened once there is work to apply.
            await using var db = await OpenDbAsync();

            if (delta.IsFullResync)
            {
                // ExecuteDeleteAsync runs immediately as its own statement. The staged inserts and
                // the token are only written by SaveChangesAsync at the end.
                await db.DeviceContacts.ExecuteDeleteAsync();
                InsertContacts(db, delta.AddedOrUpdated);
                _logger.LogInformation(
                    "[CONTACTS-PRELOAD] Full resync applied: {Count} contacts",
                    delta.AddedOrUpdated.Count);
            }
            else
            {
                // Deletions are processed first; an id present in both deletions and additions
                // (e.g. an edited contact) reappears after the inserts below.
                var removeIds = new HashSet<string>(delta.DeletedPlatformContactIds);
                // Updated contacts are removed and inserted again. For example, deletions {a} plus
                // additions with platform ids b and c give removeIds {a, b, c}, and b and c are
                // then re-added. An addition without a platform id is inserted without a prior
                // delete.
                foreach (var added in delta.AddedOrUpdated)
                {
                    if (!string.IsNullOrEmpty(added.PlatformContactId))
                        removeIds.Add(added.PlatformContactId!);
                }

                if (removeIds.Count > 0)
                {
                    // The ids are copied into a list so the query filters against a local
                    // collection. Rows with a null PlatformContactId never match.
                    var idsList = removeIds.ToList();
                    await db.DeviceContacts
                        .Where(c => c.PlatformContactId != null && idsList.Contains(c.PlatformContactId))
                        .ExecuteDeleteAsync();
                }

                InsertContacts(db, delta.AddedOrUpdated);
                _logger.LogInformation(
                    "[CONTACTS-PRELOAD] Delta applied: {Added} updates, {Deleted} deletions",
                    delta.AddedOrUpdated.Count,
                    delta.DeletedPlatformContactIds.Count);
            }

            // The token is staged in the same context as the inserts, so a single SaveChangesAsync
            // commits both together.
            await UpsertTokenAsync(db, delta.NextSyncToken);
            await db.SaveChangesAsync();
        }

        private async Task SyncViaFullEnumerationAsync()
        {
            // The contacts are read into a list once, so the logged count and the inserted rows
            // come from the same snapshot.
            var contacts = (await _deviceContactsService.GetAllContactsAsync()).ToList();

            await using var db = await OpenDbAsync();

            // This path writes no sync token and replaces the whole table.
            await db.DeviceContacts.ExecuteDeleteAsync();
            InsertContacts(db, contacts);
            await db.SaveChangesAsync();

            _logger.LogInformation("[CONTACTS-PRELOAD] Full enumeration applied: {Count} contacts", contacts.Count);
        }

        /// <summary>
        /// Stages contact inserts into the change tracker. Contacts without an id and
        /// repeats of an id already staged are skipped.
        /// </summary>
        private static void InsertContacts(LocalDbContext db, IEnumerable<Contact> contacts)
        {
            // Every row in one batch gets the same LastSynced value.
            var now = DateTime.UtcNow;
            var seenIds = new HashSet<string>();

            foreach (var contact in contacts)
            {
                // HashSet.Add returns false for a repeat, so the first occurrence wins. Ids "1",
                // "1", "" stage exactly one row.
                if (string.IsNullOrEmpty(contact.Id) || !seenIds.Add(contact.Id))
                    continue;

                // PhoneType is stored as its integer value, and GetCachedDeviceContactsAsync casts
                // it back.
                db.DeviceContacts.Add(new CachedDeviceContact
                {
                    Id = contact.Id,
                    DisplayName = contact.DisplayName,
                    GivenName = contact.GivenName,
                    FamilyName = contact.FamilyName,
                    PhoneNumber = contact.PhoneNumber,
                    Email = contact.Email,
                    Company = contact.Company,
                    PhoneType = (int)contact.PhoneType,
                    PlatformContactId = contact.PlatformContactId,
                    LastSynced = now
                });
            }
        }

        /// <summary>
        /// Opens its own context, separate from the one that later writes. A missing row or an
        /// empty value both come back as null.
        /// </summary>
        private async Task<string?> ReadTokenAsync()
        {
            await using var db = await OpenDbAsync();
            var setting = await db.Settings.FirstOrDefaultAsync(s => s.Key == SyncTokenSettingKey);
            return string.IsNullOrEmpty(setting?.Value) ? null : setting!.Value;
        }

        /// <summary>
        /// Only stages the change; the caller's SaveChangesAsync commits it. A null token is saved
        /// as an empty string, which ReadTokenAsync reads back as null.
        /// </summary>
        private static async Task UpsertTokenAsync(LocalDbContext db, string? token)
        {
            var setting = await db.Settings.FirstOrDefaultAsync(s => s.Key == SyncTokenSettingKey);
            if (setting == null)
            {
                db.Settings.Add(new LocalSetting { Key = SyncTokenSettingKey, Value = token ?? string.Empty });
            }
            else
            {
                setting.Value = token ?? string.Empty;
            }
        }

        /// <summary>Subscribes to platform contact changes so the cache tracks the device live.</summary>
        private void EnsureChangeObserverRegistered()
        {
            // Safe to call after every sync. If registration fails, the field stays null, so the
            // next successful sync tries again.
            if (_changeSubscription != null || _platformContactService == null)
                return;

            try
            {
                _changeSubscription = _platformContactService.RegisterChangeObserver(OnContactsChanged);
                _logger.LogDebug("[CONTACTS-PRELOAD] Subscribed to platform contact change observer");
            }
            catch (Exception ex)
            {
                _logger.LogWarning(ex, "[CONTACTS-PRELOAD] Failed to register change observer; live updates disabled");
            }
        }

        /// <summary>
        /// Each notification cancels the pending delay and starts a new one. Notifications at 0,
        /// 500 and 1000 ms produce a single sync about 2500 ms after the first.
        /// </summary>
        private void OnContactsChanged()
        {
            // Debounce: a burst of notifications collapses into a single re-sync.
            _debounceCts?.Cancel();
            var cts = new CancellationTokenSource();
            _debounceCts = cts;

            // Runs on the thread pool without being awaited. The re-sync still goes through the
            // lock, so it is skipped if another sync is already running.
            _ = System.Threading.Tasks.Task.Run(async () =>
            {
                try
                {
                    await System.Threading.Tasks.Task.Delay(ObserverDebounce, cts.Token);
                    await SyncDeviceContactsAsync();
                }
                catch (OperationCanceledException)
                {
                    // Superseded by a newer notification.
                }
                catch (Exception ex)
                {
                    _logger.LogWarning(ex, "[CONTACTS-PRELOAD] Live re-sync failed");
                }
            });
        }

        /// <summary>
        /// Reads straight from SQLite on every call, not from memory. A failure returns an empty
        /// list, the same result as an empty table.
        /// </summary>
        public async Task<List<Contact>> GetCachedDeviceContactsAsync()
        {
            try
            {
                await using var db = await OpenDbAsync();
                var cachedContacts = await db.DeviceContacts.ToListAsync();

                if (cachedContacts.Count == 0)
                    return new List<Contact>();

                return cachedContacts.Select(c => new Contact
                {
                    Id = c.Id,
                    DisplayName = c.DisplayName,
                    GivenName = c.GivenName,
                    FamilyName = c.FamilyName,
                    PhoneNumber = c.PhoneNumber,
                    Email = c.Email,
                    Company = c.Company,
                    PhoneType = (ContactPhoneType)c.PhoneType,
                    PlatformContactId = c.PlatformContactId,
                }).ToList();
            }
            catch (Exception ex)
            {
                _logger.LogWarning(ex, "[CONTACTS-PRELOAD] Failed to load device contacts from SQLite cache");
                return new List<Contact>();
            }
        }

        /// <summary>
        /// Returns the field itself, which is null before the first sync and after ClearCache.
        /// </summary>
        public IEnumerable<Contact>? GetPreloadedDeviceContacts() => _cachedDeviceContacts;

        /// <summary>
        /// Clears memory only. The SQLite rows and the token remain, so the next sync reloads them.
        /// </summary>
        public void ClearCache()
        {
            _cachedDeviceContacts = null;
            _logger.LogDebug("[CONTACTS-PRELOAD] In-memory caches cleared");
        }

        public void Dispose()
        {
            // The flag makes a second Dispose a no-op.
            if (_disposed)
                return;

            _disposed = true;
            // Cancelling stops a pending debounced re-sync, and disposing the subscription ends
            // further callbacks. Each step swallows its own exception so one failure cannot block
            // the next.
            try { _debounceCts?.Cancel(); } catch { }
            try { _changeSubscription?.Dispose(); } catch { }
            _syncLock.Dispose();
        }
    }
}
