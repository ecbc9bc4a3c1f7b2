namespace Softphone.Shared.Services.Interfaces;

/// <summary>
/// Result of an app permission check or request.
/// </summary>
public enum AppPermissionStatus
{
    /// <summary>
    /// Unknown is 0, so default(AppPermissionStatus) means not yet checked rather than denied.
    /// </summary>
    Unknown = 0,
    Granted = 1,
    Denied = 2
}
