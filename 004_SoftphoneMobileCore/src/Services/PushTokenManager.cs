/*
 * Keeps a device's push tokens (a VoIP and an APNs token on iOS, an FCM token on Android) in
 * secure storage through IStorageService and turns them into a Base64 header value for the server.
 * Each of the three update methods writes its token and then one shared timestamp, and the getters
 * read the same keys back. Separate synced keys record which VoIP and APNs token was last marked
 * as sent, so callers can compare them with the current ones. GetPushInfoHeaderValueAsync picks
 * the tokens the running platform needs, adds app and device details and a persisted device ID,
 * then serializes them as camel-case JSON and Base64-encodes the result.
 */
using Microsoft.Extensions.Logging;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Devices;
using System.Text;
using System.Text.Json;
using Softphone.Shared.Services.Interfaces;

namespace Softphone.Mobile.Core.Services;

/// <summary>
/// Manages push notification tokens for mobile devices
/// Supports VoIP tokens (iOS), APNs tokens (iOS), and FCM tokens (Android)
/// </summary>
public class PushTokenManager : IPushTokenManager
{
    private readonly IStorageService _storage;
    private readonly ILogger<PushTokenManager> _logger;

    // Storage keys
    private const string KEY_VOIP_TOKEN = "push_token_voip";
    private const string KEY_APNS_TOKEN = "push_token_apns";
    private const string KEY_FCM_TOKEN = "push_token_fcm";
    /// <summary>
    /// All three update methods share this key, so it holds the time of the latest update of any
    /// token kind rather than one time per token. It is written as a round-trip ISO 8601 UTC
    /// string.
    /// </summary>
    private const string KEY_TOKEN_TIMESTAMP = "push_token_timestamp";
    /// <summary>
    /// Callers compare this with the current VoIP token to tell whether the token has changed since
    /// it was last marked synced. There is no FCM counterpart.
    /// </summary>
    private const string KEY_VOIP_TOKEN_SYNCED = "push_token_voip_synced";  // Track synced VoIP token
    private const string KEY_APNS_TOKEN_SYNCED = "push_token_apns_synced";  // Track synced APNs token

    public PushTokenManager(IStorageService storage, ILogger<PushTokenManager> logger)
    {
        _storage = storage;
        _logger = logger;
    }

    public async Task UpdateVoipTokenAsync(string token)
    {
        // Null, empty and whitespace-only tokens are refused with a warning. The stored token is
        // therefore never overwritten with a blank value, and the timestamp stays as it was.
        if (string.IsNullOrWhiteSpace(token))
        {
            _logger.LogWarning("[PUSH-TOKEN] Attempted to update VoIP token with null/empty value");
            return;
        }

        // The token is written before the timestamp. If this first write throws, the exception
        // propagates and the timestamp is left untouched.
        await _storage.SetSecureAsync(KEY_VOIP_TOKEN, token);
        await _storage.SetSecureAsync(KEY_TOKEN_TIMESTAMP, DateTime.UtcNow.ToString("O"));

        // Only the length is logged, never the token text.
        _logger.LogInformation("[PUSH-TOKEN] VoIP push token updated (length: {Length})", token.Length);
    }

    public async Task UpdateApnsTokenAsync(string token)
    {
        // Same blank-input rule as the VoIP update: nothing is stored on refusal.
        if (string.IsNullOrWhiteSpace(token))
        {
            _logger.LogWarning("[PUSH-TOKEN] Attempted to update APNs token with null/empty value");
            return;
        }

        await _storage.SetSecureAsync(KEY_APNS_TOKEN, token);
        await _storage.SetSecureAsync(KEY_TOKEN_TIMESTAMP, DateTime.UtcNow.ToString("O"));

        _logger.LogInformation("[PUSH-TOKEN] APNs push token updated (length: {Length})", token.Length);
    }

    public async Task UpdateFcmTokenAsync(string token)
    {
        // Same blank-input rule as the other two update methods.
        if (string.IsNullOrWhiteSpace(token))
        {
            _logger.LogWarning("[PUSH-TOKEN] Attempted to update FCM token with null/empty value");
            return;
        }

        await _storage.SetSecureAsync(KEY_FCM_TOKEN, token);
        await _storage.SetSecureAsync(KEY_TOKEN_TIMESTAMP, DateTime.UtcNow.ToString("O"));

        _logger.LogInformation("[PUSH-TOKEN] FCM push token updated (length: {Length})", token.Length);
    }

    public async Task<string?> GetVoipTokenAsync()
    {
        return await _storage.GetSecureAsync(KEY_VOIP_TOKEN);
    }

    public async Task<string?> GetApnsTokenAsync()
    {
        return await _storage.GetSecureAsync(KEY_APNS_TOKEN);
    }

    public async Task<string?> GetFcmTokenAsync()
    {
        return await _storage.GetSecureAsync(KEY_FCM_TOKEN);
    }

    public async Task<bool> HasTokensAsync()
    {
        var voipToken = await GetVoipTokenAsync();
        var apnsToken = await GetApnsTokenAsync();
        var fcmToken = await GetFcmTokenAsync();

        // Returns true when at least one of the three keys holds a non-empty value. The three
        // reads run one after another. Because the update methods refuse blank input, a value
        // stored through them is never whitespace-only.
        return !string.IsNullOrEmpty(voipToken) || !string.IsNullOrEmpty(apnsToken) || !string.IsNullOrEmpty(fcmToken);
    }

    public async Task ClearAllTokensAsync()
    {
        // Removes six keys, including both synced markers, so after a clear the next sync
        // comparison finds no previously synced token. device_unique_id is not among them, so the
        // device ID outlives a clear.
        await _storage.RemoveSecureAsync(KEY_VOIP_TOKEN);
        await _storage.RemoveSecureAsync(KEY_APNS_TOKEN);
        await _storage.RemoveSecureAsync(KEY_FCM_TOKEN);
        await _storage.RemoveSecureAsync(KEY_TOKEN_TIMESTAMP);
        await _storage.RemoveSecureAsync(KEY_VOIP_TOKEN_SYNCED);
        await _storage.RemoveSecureAsync(KEY_APNS_TOKEN_SYNCED);

        _logger.LogInformation("All push tokens cleared");
    }

    /// <summary>
    /// Get the last successfully synced VoIP token
    /// </summary>
    public Task<string?> GetLastSyncedVoipTokenAsync()
    {
        return _storage.GetSecureAsync(KEY_VOIP_TOKEN_SYNCED);
    }

    /// <summary>
    /// Mark a VoIP token as successfully synced to server
    /// </summary>
    public async Task SetLastSyncedVoipTokenAsync(string token)
    {
        // A blank token is not recorded, so the earlier synced marker is kept.
        if (string.IsNullOrWhiteSpace(token))
        {
            _logger.LogWarning("[PUSH-TOKEN] SetLastSynced called with null/empty token");
            return;
        }

        await _storage.SetSecureAsync(KEY_VOIP_TOKEN_SYNCED, token);
        _logger.LogInformation("[PUSH-TOKEN] Marked VoIP token as synced (length: {Length})", token.Length);
    }

    /// <summary>
    /// Get the last successfully synced APNs token
    /// </summary>
    public Task<string?> GetLastSyncedApnsTokenAsync()
    {
        return _storage.GetSecureAsync(KEY_APNS_TOKEN_SYNCED);
    }

    /// <summary>
    /// Mark an APNs token as successfully synced to server
    /// </summary>
    public async Task SetLastSyncedApnsTokenAsync(string token)
    {
        if (string.IsNullOrWhiteSpace(token))
        {
            _logger.LogWarning("[PUSH-TOKEN] SetLastSynced (APNs) called with null/empty token");
            return;
        }

        await _storage.SetSecureAsync(KEY_APNS_TOKEN_SYNCED, token);
        _logger.LogInformation("[PUSH-TOKEN] Marked APNs token as synced (length: {Length})", token.Length);
    }

    /// <summary>
    /// Get the push info header value for VoIP responses
    /// Returns Base64-encoded JSON containing device push tokens
    /// </summary>
    public async Task<string?> GetPushInfoHeaderValueAsync()
    {
        try
        {
            // Lowercased platform name, for example "ios" or "android". It is computed before the
            // branch so the unsupported-platform warning can include it.
            var platform = DeviceInfo.Platform.ToString().ToLowerInvariant();

            // Build push info object
            string? voipToken = null;
            // Tokens left null are dropped from the JSON by WhenWritingNull. An Android payload
            // therefore has no voipToken or apnsToken keys, and an iOS payload has no fcmToken
            // key.
            string? apnsToken = null;
            string? fcmToken = null;

            // Get tokens based on platform
            if (DeviceInfo.Platform == DevicePlatform.iOS)
            {
                voipToken = await GetVoipTokenAsync();
                // On iOS only a missing VoIP token stops the header. A missing APNs token just
                // leaves apnsToken out of the JSON.
                apnsToken = await GetApnsTokenAsync();

                if (string.IsNullOrEmpty(voipToken))
                {
                    _logger.LogWarning("[PUSH-TOKEN] No VoIP token available for iOS device - cannot generate push info");
                    return null;
                }
            }
            else if (DeviceInfo.Platform == DevicePlatform.Android)
            {
                fcmToken = await GetFcmTokenAsync();

                if (string.IsNullOrEmpty(fcmToken))
                {
                    _logger.LogWarning("[PUSH-TOKEN] No FCM token available for Android device - cannot generate push info");
                    return null;
                }
            }
            else
            {
                _logger.LogWarning("[PUSH-TOKEN] Unsupported platform: {Platform}", platform);
                // Any platform other than iOS and Android yields null, as do the two missing-token
                // cases above. Null means no header value could be built.
                return null;
            }

            // Create push info payload
            var pushInfo = new PushInfoPayload
            {
                Platform = platform,
                VoipToken = voipToken,
                ApnsToken = apnsToken,
                FcmToken = fcmToken,
                AppBundleId = AppInfo.PackageName,
                DeviceId = await GetOrCreateDeviceIdAsync(),
                DeviceModel = DeviceInfo.Model,
                DeviceName = DeviceInfo.Name,
                OsVersion = DeviceInfo.VersionString,
                AppVersion = AppInfo.VersionString,
                Timestamp = DateTime.UtcNow
            };

            // Serialize to JSON
            var jsonOptions = new JsonSerializerOptions
            {
                PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
                WriteIndented = false,
                DefaultIgnoreCondition = System.Text.Json.Serialization.JsonIgnoreCondition.WhenWritingNull
            };

            // Camel-case naming turns VoipToken into voipToken and AppBundleId into appBundleId.
            // Properties holding empty strings are still written, because only nulls are skipped.
            var json = JsonSerializer.Serialize(pushInfo, jsonOptions);

            // Base64 encode
            var jsonBytes = Encoding.UTF8.GetBytes(json);
            // Base64 over the UTF-8 bytes gives 4 characters for every 3 bytes, rounded up; for
            // example, 300 bytes of JSON become 400 characters.
            var base64 = Convert.ToBase64String(jsonBytes);

            _logger.LogInformation("[PUSH-TOKEN] Generated push info header - {Bytes} bytes, Platform: {Platform}",
                base64.Length, platform);

            return base64;
        }
        catch (Exception ex)
        {
            // Any failure, such as a storage or serialization error, is logged and turned into a
            // null return instead of propagating.
            _logger.LogError(ex, "Error generating push info header value");
            return null;
        }
    }

    /// <summary>
    /// Get or create a unique device identifier kept in secure storage
    /// </summary>
    private async Task<string> GetOrCreateDeviceIdAsync()
    {
        // Use secure storage to persist device ID
        var deviceId = await _storage.GetSecureAsync("device_unique_id");

        // An absent or empty ID is replaced by a new GUID in its 36-character hyphenated form.
        // That GUID is stored under device_unique_id and returned by later calls.
        if (string.IsNullOrEmpty(deviceId))
        {
            // Generate new device ID
            deviceId = Guid.NewGuid().ToString();
            await _storage.SetSecureAsync("device_unique_id", deviceId);

            _logger.LogInformation("Created new device identifier");
        }

        return deviceId;
    }

    /// <summary>
    /// Internal class representing push info JSON structure for server V1 API
    /// </summary>
    private class PushInfoPayload
    {
        public string Platform { get; set; } = string.Empty; // "ios" or "android"
        public string? VoipToken { get; set; } // iOS PushKit token
        public string? ApnsToken { get; set; } // iOS APNs token
        public string? FcmToken { get; set; } // Android FCM token
        public string AppBundleId { get; set; } = string.Empty;
        public string DeviceId { get; set; } = string.Empty; // Unique device identifier
        public string DeviceModel { get; set; } = string.Empty;
        public string DeviceName { get; set; } = string.Empty;
        public string OsVersion { get; set; } = string.Empty;
        public string AppVersion { get; set; } = string.Empty;
        /// <summary>
        /// Set to DateTime.UtcNow when the payload is built, so two header values differ even when
        /// the tokens are the same.
        /// </summary>
        public DateTime Timestamp { get; set; }
    }
}
