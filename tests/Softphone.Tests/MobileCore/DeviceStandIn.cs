// Stands in for the phone the mobile core runs on: its preferences store, device info and app
// info. Plain net10.0 has no platform behind Microsoft.Maui's Preferences/DeviceInfo/AppInfo, so
// the tests hand these in-memory ones to MAUI's own SetDefault/SetCurrent hooks (internal, so
// reached by reflection) and reset them afterwards.
using System.Reflection;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Storage;

namespace Softphone.Tests.MobileCore;

/// <summary>
/// Tests that change the device stand-in run one at a time, apart from all other tests.
/// </summary>
[CollectionDefinition(Name, DisableParallelization = true)]
public class DeviceCollection
{
    public const string Name = "Mobile device stand-in";
}

public sealed class DeviceStandIn : IDisposable
{
    public MemoryPreferences Preferences { get; } = new();

    public DeviceStandIn(DevicePlatform platform)
    {
        Install(typeof(Microsoft.Maui.Storage.Preferences), "SetDefault", Preferences);
        Install(typeof(DeviceInfo), "SetCurrent", new Device(platform));
        Install(typeof(AppInfo), "SetCurrent", new App());
    }

    public void Dispose()
    {
        Install(typeof(Microsoft.Maui.Storage.Preferences), "SetDefault", null);
        Install(typeof(DeviceInfo), "SetCurrent", null);
        Install(typeof(AppInfo), "SetCurrent", null);
    }

    private static void Install(Type type, string method, object? implementation) =>
        type.GetMethod(method, BindingFlags.Static | BindingFlags.NonPublic)!.Invoke(null, [implementation]);

    public sealed class MemoryPreferences : IPreferences
    {
        public Dictionary<string, object?> Values { get; } = new();

        public bool ContainsKey(string key, string? sharedName = null) => Values.ContainsKey(key);
        public void Remove(string key, string? sharedName = null) => Values.Remove(key);
        public void Clear(string? sharedName = null) => Values.Clear();
        public void Set<T>(string key, T value, string? sharedName = null) => Values[key] = value;
        public T Get<T>(string key, T defaultValue, string? sharedName = null) =>
            Values.TryGetValue(key, out var value) ? (T)value! : defaultValue;
    }

    private sealed class Device(DevicePlatform platform) : IDeviceInfo
    {
        public string Model => "Test Phone";
        public string Manufacturer => "Test";
        public string Name => "Test device";
        public string VersionString => "18.0";
        public Version Version => new(18, 0);
        public DevicePlatform Platform => platform;
        public DeviceIdiom Idiom => DeviceIdiom.Phone;
        public DeviceType DeviceType => DeviceType.Virtual;
    }

    private sealed class App : IAppInfo
    {
        public string PackageName => "com.example.softphone";
        public string Name => "Softphone";
        public string VersionString => "1.0.0";
        public Version Version => new(1, 0, 0);
        public string BuildString => "1";
        public void ShowSettingsUI() { }
        public AppTheme RequestedTheme => AppTheme.Light;
        public AppPackagingModel PackagingModel => AppPackagingModel.Packaged;
        public LayoutDirection RequestedLayoutDirection => LayoutDirection.LeftToRight;
    }
}
