// Stands in for the start-up work MAUI's Mac Catalyst layer does before the app runs: the
// main-thread dispatcher (DispatcherProvider.SetCurrent), the main thread MainThread reports and
// dispatches to, and the Essentials that have no implementation on plain net10.0. MAUI keeps the
// hooks for these internal (SetDefault / SetCurrent / SetCustomImplementation), so they are called
// by name.
using System.Reflection;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.ApplicationModel.Communication;
using Microsoft.Maui.ApplicationModel.DataTransfer;
using Microsoft.Maui.Authentication;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Dispatching;
using Microsoft.Maui.Networking;
using Microsoft.Maui.Storage;

namespace Stubs.MacHost;

internal static class HostServices
{
    public static void Install(MainLoop loop)
    {
        DispatcherProvider.SetCurrent(new MainDispatcherProvider(loop));
        CallHook(typeof(MainThread), "SetCustomImplementation",
            new Func<bool>(() => loop.IsMainThread), new Action<Action>(loop.Post));

        var fileSystem = new HostFileSystem();
        CallHook(typeof(FileSystem), "SetCurrent", fileSystem);
        CallHook(typeof(Preferences), "SetDefault", new HostPreferences(fileSystem));
        CallHook(typeof(AppInfo), "SetCurrent", new HostAppInfo());
        CallHook(typeof(DeviceInfo), "SetCurrent", new HostDeviceInfo());
        CallHook(typeof(Connectivity), "SetCurrent", new HostConnectivity());
        CallHook(typeof(Browser), "SetDefault", new HostBrowser());
        CallHook(typeof(Launcher), "SetDefault", new HostLauncher());
        CallHook(typeof(Clipboard), "SetDefault", new HostClipboard());
        CallHook(typeof(Share), "SetDefault", new HostShare());
        CallHook(typeof(FilePicker), "SetDefault", new HostFilePicker());
        CallHook(typeof(Contacts), "SetDefault", new HostContacts());
        CallHook(typeof(WebAuthenticator), "SetDefault", HostWebAuthenticator.Instance);
    }

    private static void CallHook(Type type, string name, params object[] args)
    {
        var method = type.GetMethod(name, BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public)
            ?? throw new MissingMethodException(type.FullName, name);
        method.Invoke(null, args);
    }
}
