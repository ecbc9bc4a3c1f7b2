/*
 * Drives the Mac Catalyst call screens from the three UI events raised by CallLifecycleService: an
 * incoming call, an active call and a dismissal. Initialize attaches the handlers and Dispose
 * detaches them. Each handler moves its work onto the main thread, reads the current Shell
 * navigation and passes it to DesktopCallNavigator, which pushes or dismisses the call page. An
 * incoming call also raises the app window through the Objective-C runtime and posts a system
 * notification banner. Errors are logged and never leave a handler.
 */
using System;
using System.Runtime.InteropServices;
using Microsoft.Extensions.Logging;
using Softphone.Desktop.Services;
using Softphone.Shared.Services;
using Softphone.Shared.ViewModels;
using UserNotifications;
using NotificationsNUNMutableNotificationContent = global::UserNotifications.UNMutableNotificationContent;
using NotificationsUNNotificationSound = global::UserNotifications.UNNotificationSound;
using NotificationsUNNotificationRequest = global::UserNotifications.UNNotificationRequest;
using NotificationsUNUserNotificationCenter = global::UserNotifications.UNUserNotificationCenter;

namespace Softphone.Desktop.Platforms.MacCatalyst.Services;

/// <summary>
/// Coordinates call UI flow on Mac Catalyst.
/// Subscribes to CallLifecycleService events and shows/dismisses UI.
/// </summary>
public class MacCallCoordinatorService : IDisposable
{
    /// <summary>
    /// Supplies the three events; in the code here the coordinator only subscribes to them and
    /// unsubscribes.
    /// </summary>
    private readonly CallLifecycleService _callLifecycleService;
    /// <summary>
    /// Does the actual page push and dismissal for whichever INavigation it is handed.
    /// </summary>
    private readonly DesktopCallNavigator _navigator;
    private readonly ILogger<MacCallCoordinatorService>? _logger;
    /// <summary>
    /// Makes Dispose run its unsubscribe only once.
    /// </summary>
    private bool _disposed;

    /// <summary>
    /// Direct Objective-C message sends, one binding per call shape used: one returns a pointer and
    /// takes no arguments, the other returns nothing and takes one bool.
    /// </summary>
    [DllImport("/usr/lib/libobjc.dylib", EntryPoint = "objc_msgSend")]
    private static extern IntPtr objc_msgSend_IntPtr(IntPtr receiver, IntPtr selector);

    [DllImport("/usr/lib/libobjc.dylib", EntryPoint = "objc_msgSend")]
    private static extern void objc_msgSend_void_bool(IntPtr receiver, IntPtr selector, bool arg);

    public MacCallCoordinatorService(
        CallLifecycleService callLifecycleService,
        DesktopCallNavigator navigator,
        ILogger<MacCallCoordinatorService>? logger = null)
    {
        _callLifecycleService = callLifecycleService;
        _navigator = navigator;
        _logger = logger;
    }

    /// <summary>
    /// Initializes the coordinator and subscribes to CallLifecycleService events.
    /// Call this after services are initialized (e.g., in App.xaml.cs).
    /// </summary>
    public void Initialize()
    {
        // Call this once; each extra call adds another set of handlers, so every event would be
        // handled that many times.
        _callLifecycleService.ShowIncomingCallUI += OnShowIncomingCall;
        _callLifecycleService.ShowActiveCallUI += OnShowActiveCall;
        _callLifecycleService.DismissCallUI += OnDismissCallUI;

        _logger?.LogInformation("Mac call coordinator initialized");
    }

    /// <summary>
    /// Null while no Shell is current. The show handlers then skip navigation silently, and the
    /// dismiss handler logs a warning.
    /// </summary>
    private static Microsoft.Maui.Controls.INavigation? ShellNavigation =>
        Microsoft.Maui.Controls.Shell.Current?.Navigation;

    /// <summary>
    /// This is an async void event handler that nothing awaits, so its try/catch is the only place
    /// errors from the marshalled work surface; they are logged and not rethrown.
    /// </summary>
    private async void OnShowIncomingCall(object? sender, CallViewModel callViewModel)
    {
        try
        {
            _logger?.LogInformation("Incoming call from {DisplayName} ({Number})",
                callViewModel.DisplayName, callViewModel.Number);

            // Window activation, notifications and navigation are done on the main thread, so the
            // event can be raised from any thread.
            await Microsoft.Maui.ApplicationModel.MainThread.InvokeOnMainThreadAsync(async () =>
            {
                // Activation and the banner come before navigation, so they still happen when no
                // Shell navigation exists.
                BringAppToForeground();
                ShowMacNotification("Incoming Call", $"{callViewModel.DisplayName}\n{callViewModel.Number}");

                var navigation = ShellNavigation;
                if (navigation != null)
                    await _navigator.ShowIncomingAsync(callViewModel, navigation);
            });
        }
        catch (Exception ex)
        {
            _logger?.LogError(ex, "Error handling incoming call UI");
        }
    }

    private async void OnShowActiveCall(object? sender, CallViewModel callViewModel)
    {
        try
        {
            await Microsoft.Maui.ApplicationModel.MainThread.InvokeOnMainThreadAsync(async () =>
            {
                var navigation = ShellNavigation;
                if (navigation != null)
                    await _navigator.ShowActiveAsync(callViewModel, navigation);
            });
        }
        catch (Exception ex)
        {
            _logger?.LogError(ex, "Error handling active call UI");
        }
    }

    private async void OnDismissCallUI(object? sender, string callId)
    {
        try
        {
            _logger?.LogInformation("DismissCallUI received for {CallId}", callId);

            await Microsoft.Maui.ApplicationModel.MainThread.InvokeOnMainThreadAsync(async () =>
            {
                var navigation = ShellNavigation;
                if (navigation != null)
                {
                    // The modal stack count is logged before dismissing, which shows whether there
                    // was a call page to remove.
                    _logger?.LogInformation("Dismissing modal (stack count: {Count})",
                        navigation.ModalStack.Count);
                    await _navigator.DismissAsync(navigation);
                }
                else
                {
                    _logger?.LogWarning("No Shell navigation available for dismiss");
                }
            });
        }
        catch (Exception ex)
        {
            _logger?.LogError(ex, "Error dismissing call UI");
        }
    }

    private void DismissIncomingModal()
    {
        Microsoft.Maui.ApplicationModel.MainThread.BeginInvokeOnMainThread(async () =>
        {
            try
            {
                var navigation = ShellNavigation;
                if (navigation != null)
                    await _navigator.DismissAsync(navigation);
            }
            catch { }
        });
    }

    /// <summary>
    /// Brings the app window to the foreground on macOS when an incoming call arrives.
    /// </summary>
    private void BringAppToForeground()
    {
        try
        {
            // Gets the shared NSApplication instance, then sends activateIgnoringOtherApps: with
            // true so the window comes in front of other apps.
            var ns = objc_msgSend_IntPtr(ObjCRuntime.Class.GetHandle("NSApplication"),
                ObjCRuntime.Selector.GetHandle("sharedApplication"));
            objc_msgSend_void_bool(ns, ObjCRuntime.Selector.GetHandle("activateIgnoringOtherApps:"), true);
        }
        catch (Exception ex)
        {
            _logger?.LogWarning(ex, "Failed to bring app to foreground");
        }
    }

    /// <summary>
    /// Displays a macOS notification banner for an incoming call.
    /// </summary>
    private void ShowMacNotification(string title, string body)
    {
        try
        {
            var content = new NotificationsNUNMutableNotificationContent
            {
                Title = title,
                Body = body,
                Sound = NotificationsUNNotificationSound.Default
            };

            // A fresh GUID gives each request a unique identifier, so a new call's banner does not
            // replace an earlier one. A null trigger delivers it at once.
            var request = NotificationsUNNotificationRequest.FromIdentifier(
                $"incoming-call-{Guid.NewGuid()}", content, trigger: null);

            // The completion handler is null, so a failure reported by the notification center is
            // not seen here. Only exceptions thrown by these calls reach the catch.
            NotificationsUNUserNotificationCenter.Current.AddNotificationRequest(request, null);
        }
        catch (Exception ex)
        {
            _logger?.LogWarning(ex, "Failed to show Mac notification");
        }
    }

    public void Dispose()
    {
        if (_disposed)
            return;

        // The flag is set before unsubscribing, so a second Dispose returns at once.
        _disposed = true;

        // Unsubscribe from events
        _callLifecycleService.ShowIncomingCallUI -= OnShowIncomingCall;
        _callLifecycleService.ShowActiveCallUI -= OnShowActiveCall;
        _callLifecycleService.DismissCallUI -= OnDismissCallUI;
    }
}
