/*
 * Maps phone numbers to contact names by building a dictionary from device contacts and then
 * directory contacts, keyed by NormalizeNumber, and caching it for 60 seconds. ResolveNameAsync
 * picks one of two caches: the unscoped map in _map, filled from all directory contacts, or a
 * per-phone-system map in _systemMaps, filled from that system's contacts only. Both builds share
 * one semaphore and recheck the cache after taking it, so concurrent callers wait for a single
 * build instead of each loading contacts. A DirectoryContactsChangedMessage calls Invalidate,
 * which drops every cached map so the next lookup rebuilds.
 */
using System.Collections.Concurrent;
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.Extensions.Logging;
using Softphone.Mobile.Core.Models;
using Softphone.Shared.Models.Messages;
using Softphone.Shared.Services;
using Softphone.Shared.Services.Interfaces;

namespace Softphone.Mobile.Core.Services;

/// <summary>
/// Resolves phone numbers to caller names from the user's device contacts
/// first, then the directory contacts.
/// </summary>
public partial class ContactNameResolver : IContactNameResolver
{
    /// <summary>
    /// A map built 59 seconds ago is reused; at 60 seconds the check DateTime.UtcNow - builtAt &lt;
    /// CacheTtl fails and the next call rebuilds.
    /// </summary>
    private static readonly TimeSpan CacheTtl = TimeSpan.FromSeconds(60);

    private readonly ISharedAddressBookService _sharedAddressBookService;
    private readonly IContactsPreloadService _contactsPreloadService;
    private readonly ILogger<ContactNameResolver> _logger;

    /// <summary>
    /// One permit shared by the scoped and unscoped builds, so a build for one phone system also
    /// waits on a build for any other system or for the unscoped map.
    /// </summary>
    private readonly SemaphoreSlim _buildLock = new(1, 1);
    private IReadOnlyDictionary<string, string>? _map;
    /// <summary>
    /// Only meaningful while _map is non-null; the two are set together at the end of a build.
    /// </summary>
    private DateTime _builtAtUtc;

    // Per-phone-system maps for scoped resolution, keyed by phone system, each with its own build time.
    private readonly ConcurrentDictionary<Guid, (DateTime BuiltAtUtc, IReadOnlyDictionary<string, string> Map)> _systemMaps = new();

    public ContactNameResolver(
        ISharedAddressBookService sharedAddressBookService,
        IContactsPreloadService contactsPreloadService,
        ILogger<ContactNameResolver> logger)
    {
        _sharedAddressBookService = sharedAddressBookService;
        _contactsPreloadService = contactsPreloadService;
        _logger = logger;

        // WeakReferenceMessenger holds the recipient weakly, so this registration does not by
        // itself keep the resolver alive.
        WeakReferenceMessenger.Default.Register<DirectoryContactsChangedMessage>(this, (_, _) => Invalidate());
    }

    public async Task<string?> ResolveNameAsync(string number, Guid? phoneSystemId = null, CancellationToken cancellationToken = default)
    {
        // Blank input returns null before any map is loaded or built.
        if (string.IsNullOrWhiteSpace(number))
        {
            return null;
        }

        var map = phoneSystemId.HasValue
            ? await GetScopedNumberNameMapAsync(phoneSystemId.Value, cancellationToken)
            : await GetNumberNameMapAsync(cancellationToken);

        return map.TryGetValue(NormalizeNumber(number), out var name) ? name : null;
    }

    /// <summary>
    /// Like GetNumberNameMapAsync, but loads directory contacts for a single phone system only.
    /// Used when a phone system is given; the unscoped path keeps GetNumberNameMapAsync.
    /// </summary>
    private async Task<IReadOnlyDictionary<string, string>> GetScopedNumberNameMapAsync(Guid phoneSystemId, CancellationToken cancellationToken)
    {
        // Lock-free fast path; the same check is repeated after WaitAsync because another caller
        // may have built this map while this one waited.
        if (_systemMaps.TryGetValue(phoneSystemId, out var cached) && DateTime.UtcNow - cached.BuiltAtUtc < CacheTtl)
        {
            return cached.Map;
        }

        // If the token is cancelled while waiting, WaitAsync throws before the try, so no Release
        // runs for a permit that was never taken.
        await _buildLock.WaitAsync(cancellationToken);
        try
        {
            if (_systemMaps.TryGetValue(phoneSystemId, out cached) && DateTime.UtcNow - cached.BuiltAtUtc < CacheTtl)
            {
                return cached.Map;
            }

            var map = new Dictionary<string, string>();

            try
            {
                // Device contacts go in first so AddEntry keeps their names over directory names
                // for the same number.
                foreach (var contact in await _contactsPreloadService.GetCachedDeviceContactsAsync())
                {
                    AddEntry(map, contact.PhoneNumber, contact.DisplayName);
                }
            }
            catch (Exception ex)
            {
                _logger.LogWarning(ex, "Failed to load device contacts for scoped caller-name resolution");
            }

            // The filter lets OperationCanceledException escape only when this caller's token was
            // cancelled; then nothing is cached and the finally still releases the lock, while any
            // other failure is logged and the map keeps whatever device contacts it already has.
            try
            {
                foreach (var contact in await _sharedAddressBookService.GetContactsForPhoneSystemAsync(phoneSystemId, cancellationToken))
                {
                    AddEntry(map, contact.Number, contact.Name);
                }
            }
            catch (Exception ex) when (ex is not OperationCanceledException || !cancellationToken.IsCancellationRequested)
            {
                _logger.LogWarning(ex, "Failed to load directory contacts for scoped caller-name resolution (system {PhoneSystemId})", phoneSystemId);
            }

            IReadOnlyDictionary<string, string> result = map;
            // Cached even when empty, so if both sources fail every lookup for this system returns
            // null until the 60 seconds pass.
            _systemMaps[phoneSystemId] = (DateTime.UtcNow, result);
            _logger.LogDebug("Built scoped caller-name map for system {PhoneSystemId} with {Count} numbers", phoneSystemId, map.Count);
            return result;
        }
        finally
        {
            _buildLock.Release();
        }
    }

    public async Task<IReadOnlyDictionary<string, string>> GetNumberNameMapAsync(CancellationToken cancellationToken = default)
    {
        // Reading _map once into a local keeps the fast path from returning null if Invalidate
        // clears the field between the check and the return.
        var cached = _map;
        if (cached != null && DateTime.UtcNow - _builtAtUtc < CacheTtl)
        {
            return cached;
        }

        await _buildLock.WaitAsync(cancellationToken);
        try
        {
            if (_map != null && DateTime.UtcNow - _builtAtUtc < CacheTtl)
            {
                return _map;
            }

            var map = new Dictionary<string, string>();

            try
            {
                foreach (var contact in await _contactsPreloadService.GetCachedDeviceContactsAsync())
                {
                    AddEntry(map, contact.PhoneNumber, contact.DisplayName);
                }
            }
            catch (Exception ex)
            {
                _logger.LogWarning(ex, "Failed to load device contacts for caller-name resolution");
            }

            try
            {
                foreach (var contact in await _sharedAddressBookService.GetContactsAsync(null, cancellationToken))
                {
                    AddEntry(map, contact.Number, contact.Name);
                }
            }
            catch (Exception ex) when (ex is not OperationCanceledException || !cancellationToken.IsCancellationRequested)
            {
                _logger.LogWarning(ex, "Failed to load directory contacts for caller-name resolution");
            }

            // An empty map from two failed loads is cached here too.
            _map = map;
            _builtAtUtc = DateTime.UtcNow;
            _logger.LogDebug("Built caller-name map with {Count} numbers", map.Count);
            return map;
        }
        finally
        {
            _buildLock.Release();
        }
    }

    public void Invalidate()
    {
        // Clearing only forces a rebuild on the next call; a build already under way still stores
        // its result when it finishes.
        _map = null;
        _systemMaps.Clear();
    }

    private void AddEntry(Dictionary<string, string> map, string? number, string? name)
    {
        if (string.IsNullOrWhiteSpace(number) || string.IsNullOrWhiteSpace(name))
        {
            return;
        }

        var key = NormalizeNumber(number);
        // Keys shorter than three characters after normalization are dropped, so very short
        // numbers never resolve to a name.
        if (key.Length < 3)
        {
            return;
        }

        // Contacts are merged in priority order (device first); never overwrite a higher-priority match.
        if (!map.ContainsKey(key))
        {
            // Only the first name for a key is kept, trimmed; a device contact "Alice" and a
            // directory entry "Alice Smith" on the same number resolve to "Alice".
            map[key] = name.Trim();
        }
    }
}
