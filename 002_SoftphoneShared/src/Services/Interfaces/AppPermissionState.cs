namespace Softphone.Shared.Services.Interfaces;

/// <summary>
/// The app's permission statuses at one check (<see cref="IStartupPermissionService.GetStatusAsync"/>).
/// </summary>
public sealed record AppPermissionState(AppPermissionStatus Microphone, AppPermissionStatus Notifications)
{
    /// <summary>
    /// True only when both permissions are granted.
    /// </summary>
    public bool AllGranted => Microphone == AppPermissionStatus.Granted && Notifications == AppPermissionStatus.Granted;
}
