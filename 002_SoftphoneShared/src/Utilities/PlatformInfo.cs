/*
 * Gives the app static descriptions of the running platform and device that do not throw:
 * identifiers, display names, versions and values for the provisioning API. Each platform check
 * tests Mac Catalyst and macOS first, so both map to the Mac values before the Windows, Android
 * and iOS checks run. Most members read MAUI device or app info inside try/catch. When that info
 * throws or is null, they fall back to "Unknown", "0.0" or the platform name. No state is kept
 * between calls.
 */
namespace Softphone.Shared.Utilities;

public static class PlatformInfo
{
    public static bool IsMacCatalystOrMac =>
        OperatingSystem.IsMacCatalyst() || OperatingSystem.IsMacOS();

    public static string PlatformId()
    {
        if (IsMacCatalystOrMac) return "macos";
        if (OperatingSystem.IsWindows()) return "windows";
        if (OperatingSystem.IsAndroid()) return "android";
        if (OperatingSystem.IsIOS()) return "ios";
        return "unknown";
    }

    public static string PlatformDisplay()
    {
        if (IsMacCatalystOrMac) return "macOS";
        if (OperatingSystem.IsWindows()) return "Windows";
        if (OperatingSystem.IsAndroid()) return "Android";
        if (OperatingSystem.IsIOS()) return "iOS";
        return "Unknown";
    }

    public static string PlatformShort()
    {
        if (IsMacCatalystOrMac) return "Mac";
        if (OperatingSystem.IsWindows()) return "Windows";
        if (OperatingSystem.IsAndroid()) return "Android";
        if (OperatingSystem.IsIOS()) return "iOS";
        return "Unknown";
    }

    /// <summary>
    /// Human-readable device identifier.
    /// macOS: Environment.MachineName, other platforms:
    /// DeviceInfo.Current.Name (user-assigned device name).
    /// </summary>
    public static string DeviceName()
    {
        // On Mac the machine name is preferred. A blank name or an exception falls through to the
        // MAUI device name below.
        if (IsMacCatalystOrMac)
        {
            try
            {
                var name = Environment.MachineName;
                if (!string.IsNullOrWhiteSpace(name))
                    return name;
            }
            catch { }
        }

        try
        {
            return Microsoft.Maui.Devices.DeviceInfo.Current.Name ?? "Unknown";
        }
        catch
        {
            return "Unknown";
        }
    }

    public static string DeviceModel()
    {
        try
        {
            return Microsoft.Maui.Devices.DeviceInfo.Current.Model ?? "Unknown";
        }
        catch
        {
            return "Unknown";
        }
    }

    public static string Manufacturer()
    {
        try
        {
            return Microsoft.Maui.Devices.DeviceInfo.Current.Manufacturer ?? "Unknown";
        }
        catch
        {
            return "Unknown";
        }
    }

    public static string OsVersion()
    {
        try
        {
            var version = Microsoft.Maui.Devices.DeviceInfo.Current.VersionString;
            // Example: a VersionString of "14.2" on iOS gives "iOS 14.2", and a blank one gives
            // just "iOS".
            return string.IsNullOrWhiteSpace(version) ? PlatformDisplay() : $"{PlatformDisplay()} {version}";
        }
        catch
        {
            return PlatformDisplay();
        }
    }

    public static string AppVersion()
    {
        try
        {
            var v = Microsoft.Maui.ApplicationModel.AppInfo.Current.VersionString ?? "0.0";

            // On Windows, the MSIX version has 4 parts. Keep the first two and the
            // 4th segment so Platform matches the Velopack version.
            if (OperatingSystem.IsWindows())
            {
                var parts = v.Split('.');
                if (parts.Length == 4)
                    return $"{parts[0]}.{parts[1]}.{parts[3]}";
            }

            return v;
        }
        catch
        {
            return "0.0";
        }
    }

    /// <summary>
    /// Maps platform to the device_type value accepted by the API.
    /// </summary>
    public static string DeviceType()
    {
        if (IsMacCatalystOrMac) return "Desktop";
        if (OperatingSystem.IsWindows()) return "Desktop";
        try
        {
            // Platforms other than Mac and Windows return the MAUI idiom's name as text, such as
            // Phone or Tablet.
            var idiom = Microsoft.Maui.Devices.DeviceInfo.Current.Idiom;
            return idiom.ToString();
        }
        catch
        {
            return "Unknown";
        }
    }

    /// <summary>
    /// Maps platform to the provisioning API d parameter.
    /// Desktop = "beacon-desktop-app-v1", Mobile = "beacon-mobile-app-v1".
    /// </summary>
    public static string ProvisioningClientId()
    {
        // Mac and Windows share the desktop client id, and Android and iOS share the mobile one.
        if (IsMacCatalystOrMac || OperatingSystem.IsWindows())
            return "beacon-desktop-app-v1";
        if (OperatingSystem.IsAndroid() || OperatingSystem.IsIOS())
            return "beacon-mobile-app-v1";
        // Any platform other than these four gets the generic client id.
        return "beacon-app-v1";
    }

    /// <summary>
    /// Machine-specific device identifier for the provisioning API.
    /// Uses hostname and model on desktop platforms, model and name on phones,
    /// name on other devices.
    /// </summary>
    public static string ProvisioningDeviceId()
    {
        if (IsMacCatalystOrMac || OperatingSystem.IsWindows())
        {
            // The desktop id joins the hostname and model with a hyphen. If reading the hostname
            // throws, the prefix becomes "unknown".
            try { return Environment.MachineName + "-" + DeviceModel(); }
            catch { return "unknown-" + DeviceModel(); }
        }

        try
        {
            var info = Microsoft.Maui.Devices.DeviceInfo.Current;
            // Phones combine model and name. Other idioms use the name alone, with "Unknown" when
            // it is null.
            return info.Idiom == Microsoft.Maui.Devices.DeviceIdiom.Phone
                ? info.Model + "-" + info.Name
                : info.Name ?? "Unknown";
        }
        catch { return "Unknown"; }
    }
}
