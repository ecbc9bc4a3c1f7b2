/*
 * Keeps string secrets in the macOS keychain as generic-password items, one per key, all under a
 * single fixed service name with the key as the account. Values are written and read as UTF-8. The
 * keychain calls are synchronous and wrapped in completed tasks. No method lets an exception
 * escape, so failures surface only as null, false or a log entry. RemoveAllAsync relies on the
 * shared service name to delete every stored key at once.
 */
using System.Text.Json;
using Foundation;
using Microsoft.Extensions.Logging;
using Security;
using Softphone.Shared.Services.Interfaces;

namespace Softphone.Desktop.Platforms.MacCatalyst.Services;

/// <summary>
/// Stores secrets in the macOS Keychain via Security.framework, using the
/// legacy file-based Keychain (UseDataProtectionKeychain = false).
/// </summary>
public class MacStorageService : ISecureStorageService
{
    private readonly ILogger<MacStorageService>? _logger;

    /// <summary>
    /// Scopes every item this service creates. Changing it leaves earlier secrets unreachable and
    /// changes what RemoveAllAsync deletes.
    /// </summary>
    private const string ServiceName = "com.qualetor.desktop";

    public MacStorageService(ILogger<MacStorageService>? logger = null)
    {
        _logger = logger;
    }

    /// <summary>
    /// Returns null alike for a missing key, a record without data, a keychain error and an
    /// exception, so callers cannot tell absence from failure.
    /// </summary>
    public Task<string?> GetAsync(string key)
    {
        try
        {
            using var query = new SecRecord(SecKind.GenericPassword)
            {
                Service = ServiceName, Account = key, UseDataProtectionKeychain = false,
            };

            var record = SecKeyChain.QueryAsRecord(query, out var status);
            // Data is read only when the status is success and a record came back. ItemNotFound is
            // the ordinary miss and goes only to stderr, while other statuses are also logged as
            // warnings.
            if (status == SecStatusCode.Success && record != null)
            {
                var data = record.ValueData;
                if (data != null)
                {
                    return Task.FromResult(NSString.FromData(data, NSStringEncoding.UTF8)?.ToString());
                }

                Console.Error.WriteLine($"[keychain] get '{key}': matched a record but it carried no ValueData");
            }
            else if (status != SecStatusCode.ItemNotFound)
            {
                _logger?.LogWarning("Error retrieving keychain key {Key}: {StatusCode}", key, status);
                Console.Error.WriteLine($"[keychain] get '{key}' failed: {status}");
            }
            else
            {
                Console.Error.WriteLine($"[keychain] get '{key}': ItemNotFound");
            }

            return Task.FromResult<string?>(null);
        }
        catch (Exception ex)
        {
            _logger?.LogError(ex, "Error getting keychain value for {Key}", key);
            return Task.FromResult<string?>(null);
        }
    }

    /// <summary>
    /// Returns true only when the add succeeds. Because the old item is removed first, a failed add
    /// leaves the key with no stored value.
    /// </summary>
    public Task<bool> SetAsync(string key, string value)
    {
        try
        {
            // Delete-then-add, since SecKeyChain.Add is add-only and would
            // fail with errSecDuplicateItem on an update. The delete's status
            // is deliberately discarded: ItemNotFound on the first store is
            // the expected, normal case, and the add's status is the
            // reported outcome.
            using (var existing = new SecRecord(SecKind.GenericPassword)
            {
                Service = ServiceName, Account = key, UseDataProtectionKeychain = false,
            })
            {
                SecKeyChain.Remove(existing);
            }

            // WhenUnlocked makes the item readable only while the Mac is unlocked.
            using var record = new SecRecord(SecKind.GenericPassword)
            {
                Service = ServiceName, Account = key, UseDataProtectionKeychain = false,
                ValueData = NSData.FromString(value, NSStringEncoding.UTF8),
                Accessible = SecAccessible.WhenUnlocked,
            };

            var status = SecKeyChain.Add(record);
            if (status == SecStatusCode.Success)
            {
                return Task.FromResult(true);
            }

            _logger?.LogError("Failed to store keychain key {Key}: {StatusCode}", key, status);
            Console.Error.WriteLine($"[keychain] set '{key}' failed: {status}");
            return Task.FromResult(false);
        }
        catch (Exception ex)
        {
            _logger?.LogError(ex, "Error setting keychain value for {Key}", key);
            return Task.FromResult(false);
        }
    }

    public Task<bool> RemoveAsync(string key)
    {
        try
        {
            var status = SecKeyChain.Remove(new SecRecord(SecKind.GenericPassword)
            {
                Service = ServiceName, Account = key, UseDataProtectionKeychain = false,
            });
            // ItemNotFound counts as success, so removing an absent key returns true and repeated
            // removes do no harm.
            if (status == SecStatusCode.Success || status == SecStatusCode.ItemNotFound)
            {
                return Task.FromResult(true);
            }

            _logger?.LogError("Failed to remove keychain key {Key}: {StatusCode}", key, status);
            return Task.FromResult(false);
        }
        catch (Exception ex)
        {
            _logger?.LogError(ex, "Error removing keychain key {Key}", key);
            return Task.FromResult(false);
        }
    }

    public Task RemoveAllAsync()
    {
        try
        {
            // With no Account set, the query matches every generic-password item under
            // ServiceName, which is how all keys go in one call.
            var status = SecKeyChain.Remove(new SecRecord(SecKind.GenericPassword)
            {
                Service = ServiceName, UseDataProtectionKeychain = false,
            });
            // An empty keychain reports ItemNotFound, which is treated as a successful clear. The
            // method returns a completed task whatever the outcome.
            if (status == SecStatusCode.Success || status == SecStatusCode.ItemNotFound)
            {
                _logger?.LogInformation("Removed all keychain items");
            }
            else
            {
                _logger?.LogWarning("Failed to remove all keychain items: {StatusCode}", status);
            }

            return Task.CompletedTask;
        }
        catch (Exception ex)
        {
            _logger?.LogError(ex, "Error removing all keychain items");
            return Task.CompletedTask;
        }
    }
}
