/*
 * Puts a clickable icon in the macOS menu bar and brings the app's windows forward when it is
 * clicked, using raw objc_msgSend calls into AppKit. Initialize creates the status item, sets the
 * button image or a text fallback, and points the button's target/action at a registered
 * StatusItemClickHandler, which calls back into OnStatusItemClicked. The service owns the item and
 * a GC handle on the handler from Initialize until Dispose, which removes the item and releases
 * the handle. Initialize must run after launch.
 */
using System.Runtime.InteropServices;
using Foundation;
using Microsoft.Extensions.Logging;
using ObjCRuntime;

namespace Softphone.Desktop.Platforms.MacCatalyst.Services;

/// <summary>
/// Manages the Mac Catalyst menu bar (status bar) item using the NSStatusBar API directly.
/// Uses objc_msgSend P/Invoke for Obj-C interop.
/// </summary>
public class MacStatusBarService : IDisposable
{
    private readonly ILogger<MacStatusBarService>? _logger;

    // Must be a field — releasing the NSStatusItem removes it from the menu bar.
    private NSObject? _statusItem;
    /// <summary>
    /// AppKit does not retain a control's target. This reference and the pin below keep the handler
    /// object alive while the button can still send it actions.
    /// </summary>
    private StatusItemClickHandler? _clickHandler;
    private GCHandle _clickHandlerPin;
    private bool _disposed;

    public MacStatusBarService(ILogger<MacStatusBarService>? logger = null)
    {
        _logger = logger;
    }

    /// <summary>
    /// Creates the NSStatusItem in the Mac menu bar. Must be called after the app launches.
    /// </summary>
    public void Initialize()
    {
        // Repeat calls do nothing while an item exists. If creation failed, _statusItem stays
        // null, so a later call tries again.
        if (_statusItem is not null) return;

        try
        {
            // Create status item: [[NSStatusBar systemStatusBar] statusItemWithLength:NSVariableStatusItemLength]
            var systemStatusBarHandle = objc_msgSend_IntPtr(Class.GetHandle("NSStatusBar"), Selector.GetHandle("systemStatusBar"));
            var statusItemHandle = objc_msgSend_Double(systemStatusBarHandle, Selector.GetHandle("statusItemWithLength:"), -1);

            if (statusItemHandle == IntPtr.Zero)
            {
                _logger?.LogWarning("Failed to create NSStatusItem");
                return;
            }

            _statusItem = Runtime.GetNSObject(statusItemHandle)!;

            // Get the button
            var buttonHandle = objc_msgSend_IntPtr(statusItemHandle, Selector.GetHandle("button"));
            if (buttonHandle != IntPtr.Zero)
            {
                // Set icon image from native asset catalog
                var imageHandle = Class.GetHandle("NSImage");
                using var name = new NSString("icon_call");
                var image = objc_msgSend_IntPtr_IntPtr(imageHandle, Selector.GetHandle("imageNamed:"), name.Handle);
                // imageNamed: returns nil when no asset has that name. In that case the phone
                // character is shown as the button title instead.
                if (image != IntPtr.Zero)
                {
                    objc_msgSend_void_CGSize(image, Selector.GetHandle("setSize:"), 18, 18);
                    // AppKit draws a template image in the menu bar's own foreground color, so the
                    // icon stays visible in both light and dark menu bars.
                    objc_msgSend_void_bool(image, Selector.GetHandle("setTemplate:"), true);
                    objc_msgSend_void_IntPtr(buttonHandle, Selector.GetHandle("setImage:"), image);
                }
                else
                {
                    // Fallback: text emoji
                    using var nsTitle = new NSString("☎");
                    objc_msgSend_void_IntPtr(buttonHandle, Selector.GetHandle("setTitle:"), nsTitle.Handle);
                }

                // Assign click handler via ObjC target/action
                _clickHandler = new StatusItemClickHandler(this);
                _clickHandlerPin = GCHandle.Alloc(_clickHandler);

                // Target and action together make the button send statusItemClicked: to the
                // handler. The selector must match the Export name on StatusItemClickHandler.
                objc_msgSend_void_IntPtr(buttonHandle, Selector.GetHandle("setTarget:"), _clickHandler.Handle);
                objc_msgSend_void_IntPtr(buttonHandle, Selector.GetHandle("setAction:"), Selector.GetHandle("statusItemClicked:"));
            }

            _logger?.LogInformation("Mac menu bar status item created");
        }
        catch (Exception ex)
        {
            _logger?.LogError(ex, "Failed to initialize Mac status bar");
        }
    }

    /// <summary>
    /// Called when the status item is clicked. Restores the main window.
    /// </summary>
    internal void OnStatusItemClicked()
    {
        // Queued to the main thread, where AppKit window calls belong; the click callback itself
        // returns at once.
        MainThread.BeginInvokeOnMainThread(() =>
        {
            try
            {
                // Activate the application
                var sharedApp = objc_msgSend_IntPtr(Class.GetHandle("NSApplication"), Selector.GetHandle("sharedApplication"));
                var keyWindowHandle = objc_msgSend_IntPtr(sharedApp, Selector.GetHandle("keyWindow"));

                // If there is a key window, only that window is restored. Otherwise every window
                // in the app's windows array is deminiaturized and ordered front. In both cases
                // the app is then activated so it takes focus.
                if (keyWindowHandle == IntPtr.Zero)
                {
                    // No key window — find any hidden/miniaturized window and restore it
                    var windowsHandle = objc_msgSend_IntPtr(sharedApp, Selector.GetHandle("windows"));
                    if (windowsHandle != IntPtr.Zero)
                    {
                        var windowCount = objc_msgSend_IntPtr(windowsHandle, Selector.GetHandle("count"));
                        // count comes back as a raw nint through the untyped send, and each index
                        // is cast to a pointer-sized argument for objectAtIndex:.
                        for (long i = 0; i < windowCount; i++)
                        {
                            var windowHandle = objc_msgSend_IntPtr_IntPtr(windowsHandle, Selector.GetHandle("objectAtIndex:"), (IntPtr)i);
                            if (windowHandle != IntPtr.Zero)
                            {
                                // [window deminiaturize:nil]
                                objc_msgSend_void_IntPtr(windowHandle, Selector.GetHandle("deminiaturize:"), IntPtr.Zero);
                                // [window makeKeyAndOrderFront:nil]
                                objc_msgSend_void_IntPtr(windowHandle, Selector.GetHandle("makeKeyAndOrderFront:"), IntPtr.Zero);
                            }
                        }
                    }
                }
                else
                {
                    // [keyWindow deminiaturize:nil]
                    objc_msgSend_void_IntPtr(keyWindowHandle, Selector.GetHandle("deminiaturize:"), IntPtr.Zero);
                    // [keyWindow makeKeyAndOrderFront:nil]
                    objc_msgSend_void_IntPtr(keyWindowHandle, Selector.GetHandle("makeKeyAndOrderFront:"), IntPtr.Zero);
                }

                // [NSApp activateIgnoringOtherApps:YES]
                objc_msgSend_void_bool(sharedApp, Selector.GetHandle("activateIgnoringOtherApps:"), true);
            }
            catch (Exception ex)
            {
                _logger?.LogError(ex, "Error restoring window from status bar click");
            }
        });
    }

    public void Dispose()
    {
        // The flag is set before cleanup, so a second Dispose returns at once even if removal
        // threw.
        if (_disposed) return;
        _disposed = true;

        if (_statusItem is not null)
        {
            try
            {
                // removeStatusItem: takes the item off the menu bar. Clearing _statusItem
                // afterwards drops the managed reference to it.
                var systemStatusBarHandle = objc_msgSend_IntPtr(Class.GetHandle("NSStatusBar"), Selector.GetHandle("systemStatusBar"));
                objc_msgSend_void_IntPtr(systemStatusBarHandle, Selector.GetHandle("removeStatusItem:"), _statusItem.Handle);
            }
            catch
            {
                // Process shutting down — safe to ignore
            }

            _statusItem = null;
        }

        // The pin is freed only if Initialize got as far as the button branch and allocated it.
        // The handler reference is then cleared so it can be collected.
        if (_clickHandlerPin.IsAllocated)
            _clickHandlerPin.Free();
        _clickHandler = null;
    }

    // ----- objc_msgSend P/Invoke declarations -----

    [DllImport("/usr/lib/libobjc.dylib", EntryPoint = "objc_msgSend")]
    private static extern nint objc_msgSend_IntPtr(nint receiver, nint selector);

    /// <summary>
    /// Each extern binds the same objc_msgSend entry point with a different C# signature, so every
    /// call site passes and reads the types its selector expects.
    /// </summary>
    [DllImport("/usr/lib/libobjc.dylib", EntryPoint = "objc_msgSend")]
    private static extern nint objc_msgSend_Double(nint receiver, nint selector, double arg);

    [DllImport("/usr/lib/libobjc.dylib", EntryPoint = "objc_msgSend")]
    private static extern void objc_msgSend_void_IntPtr(nint receiver, nint selector, nint arg);

    [DllImport("/usr/lib/libobjc.dylib", EntryPoint = "objc_msgSend")]
    private static extern void objc_msgSend_void_bool(nint receiver, nint selector, bool arg);

    [DllImport("/usr/lib/libobjc.dylib", EntryPoint = "objc_msgSend")]
    private static extern nint objc_msgSend_IntPtr_IntPtr(nint receiver, nint selector, nint arg);

    /// <summary>
    /// Width and height are passed as two doubles standing for the CGSize fields that setSize:
    /// receives.
    /// </summary>
    [DllImport("/usr/lib/libobjc.dylib", EntryPoint = "objc_msgSend")]
    private static extern void objc_msgSend_void_CGSize(nint receiver, nint selector, double width, double height);
}

/// <summary>
/// ObjC-protocol class that handles the status item click action.
/// Exported as a single method "statusItemClicked:" so the ObjC target/action pattern works.
/// </summary>
[Register("StatusItemClickHandler")]
internal class StatusItemClickHandler : NSObject
{
    private readonly MacStatusBarService _service;

    public StatusItemClickHandler(MacStatusBarService service)
    {
        _service = service;
    }

    /// <summary>
    /// Export publishes this method to the Objective-C runtime under the selector the button's
    /// action was set to.
    /// </summary>
    [Export("statusItemClicked:")]
    public void StatusItemClicked(NSObject sender)
    {
        _service.OnStatusItemClicked();
    }
}
