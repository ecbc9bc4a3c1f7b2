// Stands in for the AppKit objects the Mac files reach through objc_msgSend (see native/objc.c):
// NSApplication (key window, window list, activation, Dock attention), NSWorkspace (its
// notification center, where sleep and wake are posted), NSArray, NSWindow
// (delegate, miniaturise, restore), NSProcessInfo (automatic termination), NSStatusBar with its
// status items and their buttons (title, image, target/action) and NSImage (the host has no asset
// catalog, so no named image is found). Messages to a managed NSObject are delivered to the method
// carrying the selector's [Export]. State changes are printed to the console; Click and Close do
// what a click on the status item or on a window's close button does.
using System.Runtime.InteropServices;
using Foundation;
using ObjCRuntime;

namespace Stubs.MacHost;

public static unsafe class AppKitHost
{
    private static readonly NSApplicationStandIn _application = new();
    private static readonly NSProcessInfoStandIn _processInfo = new();
    private static readonly NSStatusBarStandIn _statusBar = new();
    private static readonly NSWorkspaceStandIn _workspace = new();

    public static bool AutomaticTerminationDisabled => _processInfo.AutomaticTerminationDisabled;

    internal static NSApplicationStandIn Application => _application;

    /// <summary>
    /// NSWorkspace's own notification center, where macOS posts sleep and wake.
    /// </summary>
    public static NSNotificationCenter WorkspaceCenter => _workspace.NotificationCenter;

    [DllImport("libmachost-objc", EntryPoint = "machost_set_dispatch")]
    private static extern void SetDispatch(delegate* unmanaged<nint, nint, nint, nint, double, double, nint> dispatch);

    /// <summary>
    /// Points the Mac files' objc_msgSend imports at the stand-in library next to the program, and
    /// the library at Dispatch. Without the library the imports fail as they would off a Mac.
    /// </summary>
    internal static void Install(System.Reflection.Assembly programAssembly)
    {
        var path = Path.Combine(AppContext.BaseDirectory, "libmachost-objc.so");
        if (!File.Exists(path))
        {
            Console.WriteLine("[MacHost] libmachost-objc.so is missing: AppKit calls will fail");
            return;
        }
        var library = NativeLibrary.Load(path);
        NativeLibrary.SetDllImportResolver(programAssembly, (name, _, _) =>
            name == "/usr/lib/libobjc.dylib" ? library : IntPtr.Zero);
        NativeLibrary.SetDllImportResolver(typeof(AppKitHost).Assembly, (name, _, _) =>
            name == "libmachost-objc" ? library : IntPtr.Zero);
        SetDispatch(&Dispatch);
    }

    /// <summary>
    /// The main window of the app: the NSWindow behind a UIKit window.
    /// </summary>
    internal static void AddWindow(UIKit.UIWindow window) => _application.AddWindow(new NSWindowStandIn(window));

    [UnmanagedCallersOnly]
    private static nint Dispatch(nint receiver, nint selector, nint arg1, nint arg2, double d1, double d2)
    {
        try
        {
            return Send(receiver, Selector.Lookup(selector) ?? string.Empty, arg1, arg2, d1, d2);
        }
        catch (Exception ex)
        {
            Console.WriteLine($"[MacHost] objc_msgSend failed: {ex.Message}");
            return 0;
        }
    }

    private static nint Send(nint receiver, string selector, nint arg1, nint arg2, double d1, double d2)
    {
        var className = Class.Lookup(receiver);
        if (className != null)
        {
            return (className, selector) switch
            {
                ("NSApplication", "sharedApplication") => _application.Handle,
                ("NSProcessInfo", "processInfo") => _processInfo.Handle,
                ("NSStatusBar", "systemStatusBar") => _statusBar.Handle,
                ("NSWorkspace", "sharedWorkspace") => _workspace.Handle,
                ("NSImage", "imageNamed:") => 0,
                _ => Unknown(className, selector),
            };
        }
        // An exported method gets at most the first argument, converted by Argument. The
        // Objective-C runtime would pass every argument.
        return Runtime.GetNSObject(receiver) switch
        {
            AppKitObject target => target.Receive(selector, arg1, arg2, d1, d2),
            NSObject target when target.FindExport(selector) is { } method =>
                ToHandle(method.Invoke(target, method.GetParameters().Length == 0 ? null : new object?[] { Argument(method.GetParameters()[0].ParameterType, arg1) })),
            null => 0,
            var target => Unknown(target.GetType().Name, selector),
        };
    }

    internal static nint Unknown(string receiver, string selector)
    {
        Console.WriteLine($"[MacHost] {receiver} does not answer {selector}");
        return 0;
    }

    private static object? Argument(Type type, nint value)
    {
        if (type == typeof(IntPtr))
            return value;
        if (type == typeof(bool))
            return (value & 0xFFFFFFFF) != 0;
        return Runtime.GetNSObject(value);
    }

    private static nint ToHandle(object? result) => result switch
    {
        bool b => b ? 1 : 0,
        NSObject o => o.Handle,
        IntPtr p => p,
        _ => 0,
    };

    /// <summary>
    /// A click on the status item: its button's action is sent to its target.
    /// </summary>
    public static void ClickStatusItem()
    {
        var item = _statusBar.Items.LastOrDefault();
        if (item == null)
        {
            Console.WriteLine("[MacHost] there is no status item to click");
            return;
        }
        item.Button.Click();
    }

    /// <summary>
    /// A click on the main window's close button: the window asks its delegate windowShouldClose:,
    /// and closes unless the delegate says no.
    /// </summary>
    public static void CloseWindow()
    {
        var window = _application.Windows.FirstOrDefault();
        if (window == null)
        {
            Console.WriteLine("[MacHost] there is no window to close");
            return;
        }
        window.PerformClose();
    }

    internal static void Send(nint receiver, string selector, nint argument)
    {
        Send(receiver, selector, argument, 0, 0, 0);
    }
}

/// <summary>
/// An AppKit object of the stand-in, answering messages by selector name.
/// </summary>
internal abstract class AppKitObject : NSObject
{
    public abstract nint Receive(string selector, nint arg1, nint arg2, double d1, double d2);

    protected nint Unknown(string selector) => AppKitHost.Unknown(GetType().Name.Replace("StandIn", string.Empty), selector);
}

internal sealed class NSArrayStandIn : AppKitObject
{
    private readonly NSObject[] _items;

    public NSArrayStandIn(IEnumerable<NSObject> items) => _items = items.ToArray();

    public override nint Receive(string selector, nint arg1, nint arg2, double d1, double d2) => selector switch
    {
        "count" => _items.Length,
        "objectAtIndex:" => _items[(int)arg1].Handle,
        _ => Unknown(selector),
    };
}

internal sealed class NSApplicationStandIn : AppKitObject
{
    private readonly List<NSWindowStandIn> _windows = new();
    private NSArrayStandIn? _lastList;

    public IReadOnlyList<NSWindowStandIn> Windows => _windows;

    public void AddWindow(NSWindowStandIn window) => _windows.Add(window);

    public void RemoveWindow(NSWindowStandIn window) => _windows.Remove(window);

    public override nint Receive(string selector, nint arg1, nint arg2, double d1, double d2)
    {
        switch (selector)
        {
            case "keyWindow":
                // The first window that is not miniaturized counts as key even if
                // makeKeyAndOrderFront: was never sent. AppKit answers with the window that
                // actually holds key status.
                return _windows.FirstOrDefault(w => w.IsVisible)?.Handle ?? 0;
            case "windows":
                // Kept in a field so the array lives while the caller walks it.
                _lastList = new NSArrayStandIn(_windows);
                return _lastList.Handle;
            case "activateIgnoringOtherApps:":
                Console.WriteLine("[MacHost] app activated");
                return 0;
            case "requestUserAttention:":
                Console.WriteLine($"[MacHost] Dock icon bounces ({(arg1 == 0 ? "critical" : "informational")})");
                // Always 1, and no request is kept, so cancelUserAttentionRequest: gets no answer.
                // AppKit returns a number naming the request for that call.
                return 1;
            default:
                return Unknown(selector);
        }
    }
}

internal sealed class NSWindowStandIn : AppKitObject
{
    private NSObject? _delegate;

    public NSWindowStandIn(UIKit.UIWindow window) => Window = window;

    public UIKit.UIWindow Window { get; }

    public bool IsMiniaturized { get; private set; }

    public bool IsVisible => !IsMiniaturized;

    public override nint Receive(string selector, nint arg1, nint arg2, double d1, double d2)
    {
        switch (selector)
        {
            case "setDelegate:":
                _delegate = ObjCRuntime.Runtime.GetNSObject(arg1);
                return 0;
            case "miniaturize:":
                // Only the flag and a console line change. The delegate hears nothing, where
                // AppKit would send it windowWillMiniaturize: and windowDidMiniaturize:.
                IsMiniaturized = true;
                Console.WriteLine("[MacHost] window miniaturized to the Dock");
                return 0;
            case "deminiaturize:":
                if (IsMiniaturized)
                    Console.WriteLine("[MacHost] window restored from the Dock");
                IsMiniaturized = false;
                return 0;
            case "makeKeyAndOrderFront:":
                Console.WriteLine("[MacHost] window is key and in front");
                return 0;
            default:
                return Unknown(selector);
        }
    }

    public void PerformClose()
    {
        var shouldClose = true;
        // Only windowShouldClose: reaches the delegate. AppKit would also send windowWillClose:
        // before the window goes.
        if (_delegate?.FindExport("windowShouldClose:") is { } method)
            shouldClose = (bool)method.Invoke(_delegate, new object[] { Handle })!;
        if (!shouldClose)
        {
            Console.WriteLine("[MacHost] window close cancelled by its delegate");
            return;
        }
        Console.WriteLine("[MacHost] window closed");
        AppKitHost.Application.RemoveWindow(this);
        (Microsoft.Maui.Controls.Application.Current?.Windows.FirstOrDefault() as Microsoft.Maui.IWindow)?.Destroying();
    }
}

internal sealed class NSWorkspaceStandIn : AppKitObject
{
    public NSNotificationCenter NotificationCenter { get; } = new();

    public override nint Receive(string selector, nint arg1, nint arg2, double d1, double d2)
    {
        return selector == "notificationCenter" ? NotificationCenter.Handle : Unknown(selector);
    }
}

internal sealed class NSProcessInfoStandIn : AppKitObject
{
    public bool AutomaticTerminationDisabled { get; private set; }

    public override nint Receive(string selector, nint arg1, nint arg2, double d1, double d2)
    {
        if (selector != "disableAutomaticTermination:")
            return Unknown(selector);
        // This is a flag, not a count, and enableAutomaticTermination: is not answered, so
        // termination stays disabled. AppKit counts disable calls against enable calls.
        AutomaticTerminationDisabled = true;
        Console.WriteLine($"[MacHost] automatic termination disabled: {ObjCRuntime.Runtime.GetNSObject(arg1)}");
        return 0;
    }
}

internal sealed class NSStatusBarStandIn : AppKitObject
{
    private readonly List<NSStatusItemStandIn> _items = new();

    public IReadOnlyList<NSStatusItemStandIn> Items => _items;

    public override nint Receive(string selector, nint arg1, nint arg2, double d1, double d2)
    {
        switch (selector)
        {
            case "statusItemWithLength:":
                var item = new NSStatusItemStandIn();
                _items.Add(item);
                Console.WriteLine("[MacHost] status item added to the menu bar");
                return item.Handle;
            case "removeStatusItem:":
                _items.RemoveAll(i => i.Handle == arg1);
                Console.WriteLine("[MacHost] status item removed from the menu bar");
                return 0;
            default:
                return Unknown(selector);
        }
    }
}

internal sealed class NSStatusItemStandIn : AppKitObject
{
    public NSButtonStandIn Button { get; } = new();

    public override nint Receive(string selector, nint arg1, nint arg2, double d1, double d2)
    {
        return selector == "button" ? Button.Handle : Unknown(selector);
    }
}

internal sealed class NSButtonStandIn : AppKitObject
{
    private NSObject? _target;
    private nint _action;

    public string? Title { get; private set; }

    public override nint Receive(string selector, nint arg1, nint arg2, double d1, double d2)
    {
        switch (selector)
        {
            case "setTitle:":
                Title = ObjCRuntime.Runtime.GetNSObject(arg1)?.ToString();
                Console.WriteLine($"[MacHost] status item shows '{Title}'");
                return 0;
            case "setImage:":
                // The image is dropped; only the title is kept and printed.
                return 0;
            case "setTarget:":
                _target = ObjCRuntime.Runtime.GetNSObject(arg1);
                return 0;
            case "setAction:":
                _action = arg1;
                return 0;
            default:
                return Unknown(selector);
        }
    }

    public void Click()
    {
        // A button with no target does nothing here. AppKit would send the action along the
        // responder chain.
        if (_target == null || _action == 0)
        {
            Console.WriteLine("[MacHost] the status item has no action");
            return;
        }
        Console.WriteLine("[MacHost] status item clicked");
        AppKitHost.Send(_target.Handle, ObjCRuntime.Selector.Lookup(_action) ?? string.Empty, Handle);
    }
}
