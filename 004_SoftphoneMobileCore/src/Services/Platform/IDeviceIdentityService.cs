namespace Softphone.Mobile.Core.Services.Platform;

/// <summary>
/// Supplies the per-install device identifier the API uses to route server-side push
/// notifications to the right device token.
/// </summary>
public interface IDeviceIdentityService
{
    /// <summary>
    /// Returns the device identifier.
    /// </summary>
    Task<string> GetDeviceIdAsync();
}
