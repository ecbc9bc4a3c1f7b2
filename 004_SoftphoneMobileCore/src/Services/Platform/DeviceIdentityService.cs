using Microsoft.Extensions.Logging;
using Microsoft.Maui.Storage;

namespace Softphone.Mobile.Core.Services.Platform;

/// <summary>
/// Default <see cref="IDeviceIdentityService"/> implementation. Tries a
/// native device id first; when none is available, a generated GUID is
/// persisted in preferences and reused on every later launch.
/// </summary>
public class DeviceIdentityService : IDeviceIdentityService
{
    private const string FallbackIdPreferenceKey = "analytics.fallback_device_id";

    private readonly System.Threading.SemaphoreSlim _lock = new(1, 1);
    private readonly Microsoft.Extensions.Logging.ILogger<DeviceIdentityService>? _logger;
    private string? _cachedId;

    public DeviceIdentityService(Microsoft.Extensions.Logging.ILogger<DeviceIdentityService>? logger = null)
    {
        _logger = logger;
    }

    public async Task<string> GetDeviceIdAsync()
    {
        // This fast path skips the lock once an id is resolved. The id then stays fixed for the
        // life of this instance.
        if (_cachedId is not null) return _cachedId;

        await _lock.WaitAsync().ConfigureAwait(false);
        try
        {
            // Check again under the lock, since another caller may have resolved the id while this
            // one waited.
            if (_cachedId is not null) return _cachedId;

            var id = TryGetNativeDeviceId();
            if (!string.IsNullOrWhiteSpace(id))
            {
                _cachedId = id!;
                _logger?.LogInformation("[DeviceIdentity] Resolved native device id ({Length} chars)", id.Length);
                return _cachedId;
            }

            // Fallback: generate a stable GUID and persist it, so the same one
            // is returned next launch.
            var stored = Preferences.Get(FallbackIdPreferenceKey, string.Empty);
            if (!string.IsNullOrWhiteSpace(stored))
            {
                // Fallback ids carry the "install:" prefix. The stored value is the bare
                // 32-character GUID.
                _cachedId = $"install:{stored}";
                _logger?.LogInformation("[DeviceIdentity] Reusing persisted fallback install id");
                return _cachedId;
            }

            var generated = Guid.NewGuid().ToString("N");
            // The GUID is persisted before caching so that later launches reuse it.
            Preferences.Set(FallbackIdPreferenceKey, generated);
            _cachedId = $"install:{generated}";
            _logger?.LogInformation("[DeviceIdentity] Generated new fallback install id");
            return _cachedId;
        }
        finally
        {
            _lock.Release();
        }
    }

    private string? TryGetNativeDeviceId()
    {
        return null;
    }
}
