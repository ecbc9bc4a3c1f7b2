using System.Runtime.InteropServices;
using Foundation;
using UIKit;
using ObjCRuntime;
using Microsoft.Maui;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Hosting;
using Microsoft.Maui.Controls;
using DataModels.ApiModels.SoftPhone;

namespace Softphone.Desktop
{
    [Register ("AppDelegate")]
    public class AppDelegate : MauiUIApplicationDelegate
    {
        protected override MauiApp CreateMauiApp () => MauiProgram.CreateMauiApp ();

        [DllImport("/usr/lib/libobjc.dylib", EntryPoint = "objc_msgSend")]
        private static extern IntPtr objc_msgSend_IntPtr(IntPtr receiver, IntPtr selector);

        [Export ("application:didFinishLaunchingWithOptions:")]
        public override bool FinishedLaunching (UIApplication application, NSDictionary? launchOptions)
        {
            // The base call creates the MAUI app and its window; the observers below depend on
            // Application.Current existing.
            var result = base.FinishedLaunching (application, launchOptions);

            // Intercept window close (red X) to hide instead of destroying the window.
            // MAUI's WindowHandler nils _window on close, breaking recovery.
            // We must do this AFTER MAUI creates the window — use a delayed dispatch.
            InstallCloseInterceptAfterDelay();

            // Register for sleep/wake notifications to handle relocation + proactive re-registration
            var workspace = objc_msgSend_IntPtr(ObjCRuntime.Class.GetHandle("NSWorkspace"),
                ObjCRuntime.Selector.GetHandle("sharedWorkspace"));
            var workspaceCenter = ObjCRuntime.Runtime.GetNSObject<Foundation.NSNotificationCenter>(
                objc_msgSend_IntPtr(workspace, ObjCRuntime.Selector.GetHandle("notificationCenter")))!;
            workspaceCenter.AddObserver(
                new NSString("NSWorkspaceWillSleepNotification"),
                OnSystemWillSleep);
            workspaceCenter.AddObserver(
                new NSString("NSWorkspaceDidWakeNotification"),
                OnSystemDidWake);

            return result;
        }

        /// <summary>
        /// System is going to sleep.
        /// Suspend background tasks now so there's no fight when we wake.
        /// </summary>
        private void OnSystemWillSleep(Foundation.NSNotification notification)
        {
            System.Console.WriteLine("[AppDelegate] System going to sleep — pausing background tasks");

            // Does nothing if the current application is not App, for example during teardown.
            if (Application.Current is App app)
            {
                app.HandleAppSuspending();
            }
        }

        /// <summary>
        /// System woke from sleep — resume background tasks + trigger SIP recovery.
        /// </summary>
        private void OnSystemDidWake(Foundation.NSNotification notification)
        {
            System.Console.WriteLine("[AppDelegate] System woke from sleep — resuming background tasks and triggering SIP recovery");

            // Small delay to let WiFi/network reconnect before attempting SIP
            MainThread.BeginInvokeOnMainThread(async () =>
            {
                try
                {
                    if (Application.Current is App app)
                    {
                        // Wait for network to stabilize after wake
                        await Task.Delay(5000);

                        await app.HandleAppResumedAsync();
                    }
                }
                catch (Exception ex)
                {
                    // Any failure here is only logged, so a failed wake recovery never crashes the
                    // app.
                    System.Console.WriteLine($"[AppDelegate] Error during wake recovery: {ex.Message}");
                }
            });
        }

        /// <summary>
        /// async void, so failures are caught inside; FinishedLaunching does not wait for it and
        /// returns straight away.
        /// </summary>
        private async void InstallCloseInterceptAfterDelay()
        {
            // Wait for MAUI to finish creating and showing the window
            await Task.Delay(1000);

            try
            {
                WindowCloseInterceptor.Install();
                System.Console.WriteLine("[AppDelegate] Window close interceptor installed");
            }
            catch (Exception ex)
            {
                System.Console.WriteLine($"[AppDelegate] Failed to install close interceptor: {ex.Message}");
            }
        }

        /// <summary>
        /// Handle URL scheme invocations on macOS (e.g. tel: and beacon:// links).
        /// </summary>
        [Export ("application:openURL:options:")]
        public override bool OpenUrl (UIApplication application, NSUrl? url, NSDictionary options)
        {
            System.Console.WriteLine($"[AppDelegate] OpenUrl called: {url?.AbsoluteString}");

            // Centralised parse: returns true schemes we understand, false for the OAuth flow
            // (which we let WebAuthenticator handle itself).
            if (HandleUrl(url))
                return true;

            // Falls through for OAuth callbacks and for unrecognised or empty links, so the base
            // delegate and WebAuthenticator still see them.
            return base.OpenUrl (application, url, options);
        }

        /// <summary>
        /// Process a URL the app received.
        /// Returns true if we recognised and dispatched the URL — caller can then stop processing.
        /// </summary>
        internal static bool HandleUrl(NSUrl? url)
        {
            var urlString = url?.AbsoluteString;
            if (urlString == null) return false;

            System.Console.WriteLine($"[AppDelegate] Processing URL: {urlString}");

            // OAuth callback is handled elsewhere — let the WebAuthenticator complete it.
            if (urlString.StartsWith("beacon://oauth/callback", StringComparison.OrdinalIgnoreCase))
            {
                System.Console.WriteLine($"[AppDelegate] OAuth callback — deferring to WebAuthenticator");
                // Returning false hands the callback to the base delegate so WebAuthenticator can
                // finish the sign-in.
                return false;
            }

            // Throws if Application.Current is null; links are assumed to arrive only after launch
            // has finished.
            var app = (App)Application.Current!;

            if (BeaconProvisioningUri.IsBeaconUri(urlString))
            {
                var found = BeaconProvisioningUri.TryParseDeepLink(urlString, out var token);
                System.Console.WriteLine($"[AppDelegate] Beacon token: {(found ? "found" : "EMPTY")}");
                // A provisioning link with no token falls through to false rather than being
                // treated as handled.
                if (found) { app.HandleBeaconProtocol(token); return true; }
            }
            else if (urlString.StartsWith("tel:", StringComparison.OrdinalIgnoreCase))
            {
                // Removes the four-character scheme, so "tel: 5551234" gives "5551234"; a link
                // with nothing after the scheme is not handled.
                var number = urlString[4..].Trim();
                if (!string.IsNullOrEmpty(number)) { app.HandleTelProtocol(number); return true; }
            }

            return false;
        }
    }

    /// <summary>
    /// Intercepts the red X window close button by replacing the NSWindow delegate.
    /// MAUI's WindowHandler sets itself as the NSWindowDelegate and kills _window on close,
    /// making recovery impossible.
    /// </summary>
    internal static class WindowCloseInterceptor
    {
        private static bool _installed = false;
        private static WindowCloseHandler? _handler;
        private static GCHandle _handlerPin; // Prevent GC of the handler

        [DllImport("/usr/lib/libobjc.dylib", EntryPoint = "objc_msgSend")]
        private static extern IntPtr objc_msgSend_IntPtr(IntPtr receiver, IntPtr selector);

        [DllImport("/usr/lib/libobjc.dylib", EntryPoint = "objc_msgSend")]
        private static extern void objc_msgSend_void_bool(IntPtr receiver, IntPtr selector, bool arg);

        [DllImport("/usr/lib/libobjc.dylib", EntryPoint = "objc_msgSend")]
        private static extern void objc_msgSend_void(IntPtr receiver, IntPtr selector);

        [DllImport("/usr/lib/libobjc.dylib", EntryPoint = "objc_msgSend")]
        private static extern IntPtr objc_msgSend_IntPtr_IntPtr(IntPtr receiver, IntPtr selector, IntPtr arg);

        [DllImport("/usr/lib/libobjc.dylib", EntryPoint = "objc_msgSend")]
        private static extern void objc_msgSend_void_IntPtr(IntPtr receiver, IntPtr selector, IntPtr arg);

        public static void Install()
        {
            if (_installed) return;
            // Set before any work, so a second call returns even if the first failed part-way or
            // found no window.
            _installed = true;

            // Prevent macOS from silently terminating the app when unfocused with no visible windows.
            try
            {
                // Without this call macOS may end the app once it has no visible window and no
                // focus, which would drop phone registration.
                var nsProcessInfo = objc_msgSend_IntPtr(
                    ObjCRuntime.Class.GetHandle("NSProcessInfo"),
                    ObjCRuntime.Selector.GetHandle("processInfo"));
                // The reason string is only a label shown to the system; the handle is passed for
                // the duration of the call and the wrapper is disposed right after.
                using (var reason = new NSString("SIP registration active"))
                    objc_msgSend_void_IntPtr(nsProcessInfo,
                        ObjCRuntime.Selector.GetHandle("disableAutomaticTermination:"),
                        reason.Handle);

                System.Console.WriteLine("[WindowCloseInterceptor] Automatic termination disabled");
            }
            catch (Exception ex)
            {
                System.Console.WriteLine($"[WindowCloseInterceptor] Failed to disable auto-termination: {ex.Message}");
            }

            var app = objc_msgSend_IntPtr(ObjCRuntime.Class.GetHandle("NSApplication"),
                ObjCRuntime.Selector.GetHandle("sharedApplication"));
            // Runs about one second after launch; if MAUI has not shown a window by then, no
            // delegate is set and Install does not try again.
            var window = objc_msgSend_IntPtr(app, ObjCRuntime.Selector.GetHandle("keyWindow"));

            // keyWindow may not be resolved yet — fall back to the first window
            if (window == IntPtr.Zero)
            {
                var windows = objc_msgSend_IntPtr(app, ObjCRuntime.Selector.GetHandle("windows"));
                if (windows != IntPtr.Zero)
                {
                    // count returns an unsigned integer, read here through the pointer-returning
                    // overload; comparing with zero is enough to guard objectAtIndex: against an
                    // empty array.
                    var count = objc_msgSend_IntPtr(windows, ObjCRuntime.Selector.GetHandle("count"));
                    if (count > 0)
                        window = objc_msgSend_IntPtr_IntPtr(windows,
                            ObjCRuntime.Selector.GetHandle("objectAtIndex:"), IntPtr.Zero);
                }
            }

            if (window != IntPtr.Zero)
            {
                _handler = new WindowCloseHandler();
                // NSWindow holds its delegate weakly, so without this handle and the static field
                // the managed handler could be collected while the window still points at it.
                _handlerPin = GCHandle.Alloc(_handler); // Keep alive for GC
                objc_msgSend_void_IntPtr(window,
                    ObjCRuntime.Selector.GetHandle("setDelegate:"), _handler.Handle);
                System.Console.WriteLine("[WindowCloseInterceptor] Delegate set on NSWindow");
            }
            else
            {
                System.Console.WriteLine("[WindowCloseInterceptor] No NSWindow found");
            }
        }

   }

    /// <summary>
    /// ObjC delegate that intercepts windowShouldClose: to hide instead of destroy.
    /// </summary>
    [Register("WindowCloseHandler")]
    internal class WindowCloseHandler : NSObject
    {
        [DllImport("/usr/lib/libobjc.dylib", EntryPoint = "objc_msgSend")]
        private static extern void objc_msgSend_void_bool(IntPtr receiver, IntPtr selector, bool arg);

        [DllImport("/usr/lib/libobjc.dylib", EntryPoint = "objc_msgSend")]
        private static extern void objc_msgSend_void(IntPtr receiver, IntPtr selector);

        [Export("windowShouldClose:")]
        public bool WindowShouldClose(IntPtr sender)
        {
            System.Console.WriteLine("[WindowCloseHandler] Intercepted window close — hiding instead");
            // Returning false cancels the close, and minimising keeps the window object alive so
            // it can be restored from the Dock.
            objc_msgSend_void(sender, ObjCRuntime.Selector.GetHandle("miniaturize:"));
            return false;
        }
    }
}
