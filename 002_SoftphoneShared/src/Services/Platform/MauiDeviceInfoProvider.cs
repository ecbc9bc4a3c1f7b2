using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Devices;
using Softphone.Shared.Services.Interfaces;

namespace Softphone.Shared.Services.Platform;

/// <summary>
/// MAUI delegate for device identity. Registered in MAUI app DI so services
/// like LicenseService can pass real device info to the portal without
/// binding to the platform directly.
/// </summary>
/// <remarks>
/// MAUI's DeviceInfo getters can throw when accessed outside the UI
/// thread before Application.Current is initialised — defensive.
/// </remarks>
public sealed class MauiDeviceInfoProvider : IDeviceInfoProvider
{
    public string DeviceName
    {
        get
        {
            // Falls back to the host's machine name when MAUI gives no name or throws, so callers
            // always get a non-null string.
            try { return DeviceInfo.Current.Name ?? Environment.MachineName; }
            catch { return Environment.MachineName; }
        }
    }

    public string DeviceModel
    {
        get
        {
            try { return DeviceInfo.Current.Model ?? "Unknown"; }
            catch { return "Unknown"; }
        }
    }

    public string Manufacturer
    {
        get
        {
            try { return DeviceInfo.Current.Manufacturer ?? "Unknown"; }
            catch { return "Unknown"; }
        }
    }

    public string OsVersionString
    {
        get
        {
            // An unreadable OS version becomes an empty string rather than a placeholder, so
            // callers can tell it apart from a real value.
            try { return DeviceInfo.Current.VersionString ?? string.Empty; }
            catch { return string.Empty; }
        }
    }

    public string AppVersionString
    {
        get
        {
            // "0.0" stands in for an unreadable app version, keeping the value in a version-like
            // shape.
            try { return AppInfo.Current.VersionString ?? "0.0"; }
            catch { return "0.0"; }
        }
    }

    public string Idiom
    {
        get
        {
            // Idiom is a value type, so only a thrown exception leads to the empty fallback.
            try { return DeviceInfo.Current.Idiom.ToString(); }
            catch { return string.Empty; }
        }
    }
}
