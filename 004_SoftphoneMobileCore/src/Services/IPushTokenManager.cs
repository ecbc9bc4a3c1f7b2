namespace Softphone.Mobile.Core.Services;

/// <summary>
/// Stores the device's push tokens (VoIP and APNs on iOS, FCM on Android), remembers which ones
/// the server already has, and builds the push-info header sent with SIP responses.
/// </summary>
public interface IPushTokenManager
{
    Task UpdateVoipTokenAsync(string token);
    Task UpdateApnsTokenAsync(string token);
    Task UpdateFcmTokenAsync(string token);
    Task<string?> GetVoipTokenAsync();
    Task<string?> GetApnsTokenAsync();
    Task<string?> GetFcmTokenAsync();
    Task<bool> HasTokensAsync();
    Task ClearAllTokensAsync();
    Task<string?> GetLastSyncedVoipTokenAsync();
    Task SetLastSyncedVoipTokenAsync(string token);
    Task<string?> GetLastSyncedApnsTokenAsync();
    Task SetLastSyncedApnsTokenAsync(string token);
    Task<string?> GetPushInfoHeaderValueAsync();
}
