using Microsoft.Extensions.Logging;
using Softphone.Shared.Services;
using Softphone.Shared.Services.Interfaces;

namespace Softphone.Desktop.Platforms.MacCatalyst.Services;

/// <summary>
/// Mac Catalyst-specific storage service that stores encrypted data in Keychain.
/// Extends PreferencesStorageService and overrides methods to use Keychain instead of Preferences.
/// </summary>
public sealed class MacCatalystStorageService : PreferencesStorageService
{
    /// <summary>
    /// Only the secure get, set and remove calls go to the keychain; every other storage call keeps
    /// the base class behaviour.
    /// </summary>
    private readonly ISecureStorageService _keychain;

    public MacCatalystStorageService(
        ISecureStorageService keychain,
        ILogger<PreferencesStorageService>? logger = null) : base(logger)
    {
        _keychain = keychain;
    }

    public override Task<string?> GetSecureAsync(string key)
        => _keychain.GetAsync(key);

    public override Task SetSecureAsync(string key, string value)
        => _keychain.SetAsync(key, value);

    public override Task<bool> RemoveSecureAsync(string key)
        => _keychain.RemoveAsync(key);
}
