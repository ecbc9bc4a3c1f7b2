namespace Softphone.Shared.Services.Interfaces;

/// <summary>
/// Startup checks and requests for app permissions.
/// </summary>
public interface IStartupPermissionService
{
    Task<AppPermissionState> GetStatusAsync();
    Task<AppPermissionStatus> RequestMicrophoneAsync();

    /// <summary>
    /// Requests notification permission and returns the resulting status.
    /// </summary>
    Task<AppPermissionStatus> RequestNotificationsAsync();

    /// <summary>
    /// Opens the system settings for the app, where a denied permission can be re-enabled.
    /// </summary>
    void OpenAppSettings();
    void OpenNotificationSettings();
}
