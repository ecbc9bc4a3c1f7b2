/*
 * Turns call lifecycle events from CallLifecycleService into desktop UI work: raising the main
 * window, a tray notification, the ringtone, and the incoming or active call pages shown through
 * DesktopCallNavigator. Initialize subscribes three handlers once, and each handler moves its work
 * onto the main thread with BeginInvokeOnMainThread and logs any exception rather than letting it
 * escape. RingtoneService and TrayIconService are resolved from the service provider at each use,
 * and a null result skips that step. Settings are read from storage under "app_settings" each time
 * they are needed, so a changed setting takes effect on the next call.
 */
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Softphone.Desktop.Platforms.Windows;
using Softphone.Desktop.ViewModels;
using Softphone.Shared.Services;
using Softphone.Shared.Services.Interfaces;
using Softphone.Shared.ViewModels;

namespace Softphone.Desktop.Services
{
    /// <summary>
    /// Coordinates the CallLifecycleService with desktop UI navigation.
    /// Subscribes to call lifecycle events and presents the appropriate desktop window.
    /// </summary>
    public class CallCoordinatorService
    {
        private readonly IServiceProvider _serviceProvider;
        private readonly CallLifecycleService _callLifecycleService;
        private readonly DesktopCallNavigator _navigator;
        private readonly IStorageService _storageService;
        private readonly ILogger<CallCoordinatorService>? _logger;
        /// <summary>
        /// Set only by Initialize; a second Initialize returns early, since subscribing again would
        /// make every lifecycle event run its handler twice.
        /// </summary>
        private bool _isInitialized;

        public CallCoordinatorService(
            IServiceProvider serviceProvider,
            CallLifecycleService callLifecycleService,
            DesktopCallNavigator navigator,
            IStorageService storageService,
            ILogger<CallCoordinatorService>? logger = null)
        {
            _serviceProvider = serviceProvider;
            _callLifecycleService = callLifecycleService;
            _navigator = navigator;
            _storageService = storageService;
            _logger = logger;
        }

        /// <summary>
        /// Initializes the coordinator by subscribing to call lifecycle events.
        /// Call this once during application startup.
        /// </summary>
        public void Initialize()
        {
            if (_isInitialized)
                return;

            _callLifecycleService.ShowIncomingCallUI += OnShowIncomingCall;
            _callLifecycleService.ShowActiveCallUI += OnShowActiveCall;
            _callLifecycleService.DismissCallUI += OnDismissCallUI;

            _isInitialized = true;
            _logger?.LogInformation("CallCoordinatorService initialized");
        }

        /// <summary>
        /// Null when there is no current application or main page yet; each handler then stops
        /// before navigating, after any ringtone or tray steps that came earlier.
        /// </summary>
        private static INavigation? MainNavigation => Application.Current?.MainPage?.Navigation;

        private void OnShowIncomingCall(object? sender, CallViewModel callViewModel)
        {
            _logger?.LogInformation("Incoming call from {CallerName} ({CallerNumber})", callViewModel.DisplayName, callViewModel.Number);

            // Alerts come before navigation, so the window, tray notification and ringtone still
            // happen when no navigation is available or showing the incoming page fails.
            MainThread.BeginInvokeOnMainThread(async () =>
            {
                try
                {
                    // Bring window to foreground
                    BringWindowToForeground();

                    // Show tray icon notification (separate from phone window)
                    ShowTrayNotification(callViewModel.DisplayName, callViewModel.Number);

                    // Start ringtone only if enabled in settings
                    if (await IsRingtoneEnabledAsync())
                        _serviceProvider.GetService<RingtoneService>()?.StartRingtone();

                    var navigation = MainNavigation;
                    if (navigation is null)
                        return;

                    // The navigator may return null; then no answer or decline hook is attached,
                    // and within this class only OnShowActiveCall and OnDismissCallUI stop the
                    // ringtone.
                    var incomingUI = await _navigator.ShowIncomingAsync(callViewModel, navigation);

                    // Wire up ringtone stop on answer/decline
                    if (incomingUI is not null)
                    {
                        // The ringtone service is resolved when the event fires; StopRingtone
                        // returns at once when nothing is playing, so the later stop in
                        // OnShowActiveCall is harmless.
                        incomingUI.CallAnswerInitiated += (_, _) => _serviceProvider.GetService<RingtoneService>()?.StopRingtone();
                        incomingUI.CallDeclined += (_, _) => _serviceProvider.GetService<RingtoneService>()?.StopRingtone();
                    }
                }
                catch (Exception ex)
                {
                    _logger?.LogError(ex, "Error showing incoming call UI");
                }
            });
        }

        private void OnShowActiveCall(object? sender, CallViewModel callViewModel)
        {
            _logger?.LogInformation("Active call UI requested for {CallId}", callViewModel.CallId);

            MainThread.BeginInvokeOnMainThread(async () =>
            {
                try
                {
                    // Stop ringtone if playing
                    var ringtoneService = _serviceProvider.GetService<RingtoneService>();
                    // Stopped before navigation so the ringing ends even if there is no navigation
                    // or ShowActiveAsync throws.
                    ringtoneService?.StopRingtone();

                    var navigation = MainNavigation;
                    if (navigation is null)
                        return;

                    await _navigator.ShowActiveAsync(callViewModel, navigation);
                }
                catch (Exception ex)
                {
                    _logger?.LogError(ex, "Error showing active call UI");
                }
            });
        }

        private void OnDismissCallUI(object? sender, string callId)
        {
            _logger?.LogInformation("Dismiss call UI requested for {CallId}", callId);

            MainThread.BeginInvokeOnMainThread(async () =>
            {
                try
                {
                    // Stop ringtone
                    var ringtoneService = _serviceProvider.GetService<RingtoneService>();
                    ringtoneService?.StopRingtone();

                    // Navigate back to main content
                    var navigation = MainNavigation;
                    if (navigation is not null)
                        await _navigator.DismissAsync(navigation);
                }
                catch (Exception ex)
                {
                    _logger?.LogError(ex, "Error dismissing call UI");
                }
            });
        }

        private void BringWindowToForeground()
        {
            try
            {
                // Only the App type exposes ShowMainWindow; any other application object leaves
                // the window as it is.
                if (Microsoft.Maui.Controls.Application.Current is App app)
                {
                    app.ShowMainWindow();
                }
            }
            catch (Exception ex)
            {
                _logger?.LogWarning(ex, "Error bringing window to foreground");
            }
        }

        /// <summary>
        /// Called without await so a slow settings read does not hold up the ringtone or
        /// navigation; its own try is needed because exceptions from an async void method do not
        /// reach the caller's catch.
        /// </summary>
        private async void ShowTrayNotification(string callerName, string callerNumber)
        {
            try
            {
                var settings = await _storageService.GetAsync<AppSettings>("app_settings");
                // Only an explicit false skips the notification; missing settings give null, which
                // is not equal to false, so the notification is shown.
                if (settings?.DesktopNotifications == false)
                    return;

                var trayService = _serviceProvider.GetService<Softphone.Desktop.Platforms.Windows.TrayIconService>();
                trayService?.ShowIncomingCallNotification(callerName, callerNumber);
            }
            catch (Exception ex)
            {
                _logger?.LogWarning(ex, "Error showing tray notification");
            }
        }

        private async Task<bool> IsRingtoneEnabledAsync()
        {
            try
            {
                var settings = await _storageService.GetAsync<AppSettings>("app_settings");
                // Missing settings, a null result or a failed read all default to ringing, so a
                // storage problem never silences an incoming call.
                return settings?.PlayRingtone ?? true;
            }
            catch
            {
                return true;
            }
        }
    }
}
