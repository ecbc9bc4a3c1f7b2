// Stands in for the MAUI Essentials of a Mac app that plain net10.0 lacks: app data and cache
// folders, preferences kept in a file there, app and device facts, network state, and the browser,
// launcher, clipboard, share sheet, file picker and contacts. There is no screen or second app here:
// what would open elsewhere is printed to the console.
using System.Net.NetworkInformation;
using System.Reflection;
using System.Text.Json;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.ApplicationModel.Communication;
using Microsoft.Maui.ApplicationModel.DataTransfer;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Networking;
using Microsoft.Maui.Storage;

namespace Stubs.MacHost;

internal sealed class HostFileSystem : IFileSystem
{
    public HostFileSystem()
    {
        var name = Assembly.GetEntryAssembly()?.GetName().Name ?? "app";
        AppDataDirectory = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), name);
        CacheDirectory = Path.Combine(AppDataDirectory, "Caches");
        Directory.CreateDirectory(CacheDirectory);
    }

    public string CacheDirectory { get; }

    public string AppDataDirectory { get; }

    /// <summary>
    /// The app bundle's files are the files beside the program.
    /// </summary>
    public Task<Stream> OpenAppPackageFileAsync(string filename)
    {
        return Task.FromResult<Stream>(File.OpenRead(Path.Combine(AppContext.BaseDirectory, filename)));
    }

    public Task<bool> AppPackageFileExistsAsync(string filename)
    {
        return Task.FromResult(File.Exists(Path.Combine(AppContext.BaseDirectory, filename)));
    }
}

/// <summary>
/// Kept in preferences.json in the app data folder, one section per shared name; written on every
/// change, as the Mac's user defaults are.
/// </summary>
internal sealed class HostPreferences : IPreferences
{
    private readonly string _path;
    private readonly Dictionary<string, Dictionary<string, JsonElement>> _sections;

    public HostPreferences(IFileSystem fileSystem)
    {
        Directory.CreateDirectory(fileSystem.AppDataDirectory);
        _path = Path.Combine(fileSystem.AppDataDirectory, "preferences.json");
        _sections = File.Exists(_path)
            ? JsonSerializer.Deserialize<Dictionary<string, Dictionary<string, JsonElement>>>(File.ReadAllText(_path)) ?? new()
            : new();
    }

    public bool ContainsKey(string key, string? sharedName = null)
    {
        lock (_sections)
            return Section(sharedName).ContainsKey(key);
    }

    public void Remove(string key, string? sharedName = null)
    {
        lock (_sections)
        {
            Section(sharedName).Remove(key);
            Save();
        }
    }

    public void Clear(string? sharedName = null)
    {
        lock (_sections)
        {
            Section(sharedName).Clear();
            Save();
        }
    }

    /// <summary>
    /// Any value the JSON serializer handles is stored here and read back by Get, unlike MAUI,
    /// whose Preferences accept only a fixed set of simple types and throw NotSupportedException
    /// for others.
    /// </summary>
    public void Set<T>(string key, T value, string? sharedName = null)
    {
        lock (_sections)
        {
            if (value == null)
                Section(sharedName).Remove(key);
            else
                Section(sharedName)[key] = JsonSerializer.SerializeToElement(value);
            Save();
        }
    }

    public T Get<T>(string key, T defaultValue, string? sharedName = null)
    {
        lock (_sections)
        {
            return Section(sharedName).TryGetValue(key, out var value) ? value.Deserialize<T>()! : defaultValue;
        }
    }

    private Dictionary<string, JsonElement> Section(string? sharedName)
    {
        var name = sharedName ?? string.Empty;
        if (!_sections.TryGetValue(name, out var section))
            _sections[name] = section = new Dictionary<string, JsonElement>();
        return section;
    }

    private void Save() => File.WriteAllText(_path, JsonSerializer.Serialize(_sections));
}

internal sealed class HostAppInfo : IAppInfo
{
    private readonly AssemblyName _entry = Assembly.GetEntryAssembly()?.GetName() ?? new AssemblyName("app");

    public string PackageName => _entry.Name ?? "app";

    public string Name => _entry.Name ?? "app";

    public string VersionString => Version.ToString(3);

    public Version Version => _entry.Version ?? new Version(1, 0, 0);

    public string BuildString => Version.Revision < 0 ? "0" : Version.Revision.ToString();

    /// <summary>
    /// This stub always reports Light, whereas MAUI reports the theme the system is currently set
    /// to.
    /// </summary>
    public AppTheme RequestedTheme => AppTheme.Light;

    public AppPackagingModel PackagingModel => AppPackagingModel.Unpackaged;

    public LayoutDirection RequestedLayoutDirection => LayoutDirection.LeftToRight;

    public void ShowSettingsUI() => Console.WriteLine("[MacHost] open the app's settings");
}

internal sealed class HostDeviceInfo : IDeviceInfo
{
    public string Model => "Mac";

    public string Manufacturer => "Apple";

    public string Name => Environment.MachineName;

    public string VersionString => Environment.OSVersion.Version.ToString();

    public Version Version => Environment.OSVersion.Version;

    public DevicePlatform Platform => DevicePlatform.MacCatalyst;

    public DeviceIdiom Idiom => DeviceIdiom.Desktop;

    public DeviceType DeviceType => DeviceType.Physical;
}

/// <summary>
/// The servers this program talks to run on this machine, so any interface that is up, loopback
/// included, counts as reaching them.
/// </summary>
internal sealed class HostConnectivity : IConnectivity
{
    private event EventHandler<ConnectivityChangedEventArgs>? _changed;

    public HostConnectivity()
    {
        NetworkChange.NetworkAddressChanged += (_, _) =>
            _changed?.Invoke(this, new ConnectivityChangedEventArgs(NetworkAccess, ConnectionProfiles));
    }

    public IEnumerable<ConnectionProfile> ConnectionProfiles =>
        Up().Select(n => n.NetworkInterfaceType == NetworkInterfaceType.Wireless80211
            ? ConnectionProfile.WiFi
            : ConnectionProfile.Ethernet).Distinct().ToList();

    public NetworkAccess NetworkAccess => Up().Any() ? NetworkAccess.Internet : NetworkAccess.None;

    public event EventHandler<ConnectivityChangedEventArgs> ConnectivityChanged
    {
        add => _changed += value;
        remove => _changed -= value;
    }

    private static IEnumerable<NetworkInterface> Up() =>
        NetworkInterface.GetAllNetworkInterfaces().Where(n => n.OperationalStatus == OperationalStatus.Up
            || n.NetworkInterfaceType == NetworkInterfaceType.Loopback);
}

internal sealed class HostBrowser : IBrowser
{
    public Task<bool> OpenAsync(Uri uri, BrowserLaunchOptions options)
    {
        Console.WriteLine($"[MacHost] open in the browser: {uri}");
        return Task.FromResult(true);
    }
}

internal sealed class HostLauncher : ILauncher
{
    /// <summary>
    /// Every URI counts as openable here, while MAUI asks the system whether some app handles the
    /// URI's scheme.
    /// </summary>
    public Task<bool> CanOpenAsync(Uri uri) => Task.FromResult(true);

    public Task<bool> OpenAsync(Uri uri)
    {
        Console.WriteLine($"[MacHost] open with its app: {uri}");
        return Task.FromResult(true);
    }

    public Task<bool> OpenAsync(OpenFileRequest request)
    {
        Console.WriteLine($"[MacHost] open file with its app: {request.File?.FullPath}");
        return Task.FromResult(true);
    }

    public Task<bool> TryOpenAsync(Uri uri) => OpenAsync(uri);
}

internal sealed class HostClipboard : IClipboard
{
    /// <summary>
    /// The text is kept only in this object, not on the system pasteboard that MAUI uses, so
    /// nothing outside the process sees it and it is gone when the program ends.
    /// </summary>
    private string? _text;

    public bool HasText => !string.IsNullOrEmpty(_text);

    public event EventHandler<EventArgs>? ClipboardContentChanged;

    public Task SetTextAsync(string? text)
    {
        _text = text;
        ClipboardContentChanged?.Invoke(this, EventArgs.Empty);
        return Task.CompletedTask;
    }

    public Task<string?> GetTextAsync() => Task.FromResult(_text);
}

internal sealed class HostShare : IShare
{
    public Task RequestAsync(ShareTextRequest request)
    {
        Console.WriteLine($"[MacHost] share text: {request.Text ?? request.Uri}");
        return Task.CompletedTask;
    }

    public Task RequestAsync(ShareFileRequest request)
    {
        Console.WriteLine($"[MacHost] share file: {request.File?.FullPath}");
        return Task.CompletedTask;
    }

    public Task RequestAsync(ShareMultipleFilesRequest request)
    {
        Console.WriteLine($"[MacHost] share files: {string.Join(", ", request.Files?.Select(f => f.FullPath) ?? [])}");
        return Task.CompletedTask;
    }
}

/// <summary>
/// Nobody is at the screen to choose a file, so the picker closes as if cancelled.
/// </summary>
internal sealed class HostFilePicker : IFilePicker
{
    public Task<FileResult?> PickAsync(PickOptions? options = null)
    {
        Console.WriteLine("[MacHost] file picker shown and closed with no choice");
        return Task.FromResult<FileResult?>(null);
    }

    public Task<IEnumerable<FileResult>?> PickMultipleAsync(PickOptions? options = null)
    {
        Console.WriteLine("[MacHost] file picker shown and closed with no choice");
        return Task.FromResult<IEnumerable<FileResult>?>(Array.Empty<FileResult>());
    }
}

/// <summary>
/// The host's address book is empty.
/// </summary>
internal sealed class HostContacts : IContacts
{
    public Task<Contact?> PickContactAsync() => Task.FromResult<Contact?>(null);

    public Task<IEnumerable<Contact>> GetAllAsync(CancellationToken cancellationToken = default)
    {
        return Task.FromResult<IEnumerable<Contact>>(Array.Empty<Contact>());
    }
}
