using System;
using System.Threading.Tasks;
using System.Windows.Input;
using Microsoft.Extensions.Logging;
using Microsoft.Maui.Controls;
using Microsoft.Maui.ApplicationModel;
using Softphone.Mobile.Core.Services;
using Softphone.Shared.Services.Interfaces;

namespace Softphone.Mobile.Core.ViewModels;

/// <summary>
/// ViewModel for the permissions-required screen. Presents rows for each
/// runtime permission the app needs (microphone, notifications) with a
/// per-row grant button, and surfaces an <see cref="AllGrantedChanged"/>
/// event once all rows are in the granted state so the host page can
/// navigate the user into the main app.
///
/// Settings-deny-once on iOS, or any "Don't ask again" path on either
/// platform, leaves the row in the Denied state — there's nothing more we
/// can do via the in-app prompt at that point, so the action button is
/// relabelled "Open Settings" and deep-links to the OS app-specific
/// settings screen instead.
/// </summary>
public sealed class PermissionsRequiredViewModel : BaseViewModel
{
    private readonly IStartupPermissionService _permissionService;
    private readonly LocalizationService _localization;
    private AppPermissionStatus _microphoneStatus;
    private AppPermissionStatus _notificationStatus;

    public PermissionsRequiredViewModel(
        IStartupPermissionService permissionService,
        LocalizationService localization,
        ILogger<PermissionsRequiredViewModel> logger)
        : base(logger)
    {
        _permissionService = permissionService;
        _localization = localization;

        // Both commands share the IsBusy gate, so one permission request blocks the other row's
        // button until it finishes.
        GrantMicrophoneCommand = new Command(async () => await OnGrantMicrophoneAsync(), () => !IsBusy);
        GrantNotificationsCommand = new Command(async () => await OnGrantNotificationsAsync(), () => !IsBusy);
    }

    /// <summary>
    /// Fires after both permissions reach <see cref="AppPermissionStatus.Granted"/>.
    /// </summary>
    public event EventHandler? AllGrantedChanged;

    public AppPermissionStatus MicrophoneStatus
    {
        get => _microphoneStatus;
        private set
        {
            // SetProperty returns false when the value is unchanged, so dependent notifications
            // fire only on a real transition.
            if (SetProperty(ref _microphoneStatus, value))
            {
                OnPropertyChanged(nameof(IsMicrophoneGranted));
                OnPropertyChanged(nameof(ShowMicrophoneAction));
                OnPropertyChanged(nameof(MicrophoneActionLabel));
                OnPropertyChanged(nameof(MicrophoneStatusLabel));
                // AllGranted depends on both rows, so each status setter must raise it alongside
                // its own derived properties.
                OnPropertyChanged(nameof(AllGranted));
            }
        }
    }

    public AppPermissionStatus NotificationStatus
    {
        get => _notificationStatus;
        private set
        {
            if (SetProperty(ref _notificationStatus, value))
            {
                OnPropertyChanged(nameof(IsNotificationGranted));
                OnPropertyChanged(nameof(ShowNotificationAction));
                OnPropertyChanged(nameof(NotificationActionLabel));
                OnPropertyChanged(nameof(NotificationStatusLabel));
                OnPropertyChanged(nameof(AllGranted));
            }
        }
    }

    public bool IsMicrophoneGranted => MicrophoneStatus == AppPermissionStatus.Granted;

    public bool IsNotificationGranted => NotificationStatus == AppPermissionStatus.Granted;

    /// <summary>
    /// Hide the per-row action button once the permission is granted, so the
    /// screen settles into an "all clear" state instead of showing a
    /// now-pointless button.
    /// </summary>
    public bool ShowMicrophoneAction => !IsMicrophoneGranted;

    public bool ShowNotificationAction => !IsNotificationGranted;

    public bool AllGranted => IsMicrophoneGranted && IsNotificationGranted;

    // ── Localized strings ──

    public string Heading => _localization.GetString("Permissions_Heading");

    public string Subheading => _localization.GetString("Permissions_Subheading");

    public string MicrophoneTitle => _localization.GetString("Permissions_Microphone_Title");

    public string MicrophoneDescription => _localization.GetString("Permissions_Microphone_Description");

    public string NotificationTitle => _localization.GetString("Permissions_Notifications_Title");

    public string NotificationDescription => _localization.GetString("Permissions_Notifications_Description");

    public string GrantedLabel => _localization.GetString("Permissions_Granted");

    public string MicrophoneStatusLabel => StatusLabelFor(MicrophoneStatus);

    public string NotificationStatusLabel => StatusLabelFor(NotificationStatus);

    public string MicrophoneActionLabel => ActionLabelFor(MicrophoneStatus);

    public string NotificationActionLabel => ActionLabelFor(NotificationStatus);

    // ── Commands ──

    public ICommand GrantMicrophoneCommand { get; }

    public ICommand GrantNotificationsCommand { get; }

    // ── Public API ──

    /// <summary>
    /// Bring status labels in line with the platform's current view. Called
    /// from <c>OnAppearing</c> so a return-from-Settings re-render reflects
    /// the change without requiring explicit re-prompt.
    /// </summary>
    public async Task RefreshAsync()
    {
        var state = await _permissionService.GetStatusAsync();
        // The status setters raise PropertyChanged for bound labels and visibility, so they are
        // applied on the main thread even when the service call resumes elsewhere.
        await MainThread.InvokeOnMainThreadAsync(() =>
        {
            MicrophoneStatus = state.Microphone;
            NotificationStatus = state.Notifications;
        });

        // Raised on every refresh that finds both granted, so a return from Settings moves the
        // user on without another tap; handlers of AllGrantedChanged may therefore see it more
        // than once.
        if (state.AllGranted)
        {
            AllGrantedChanged?.Invoke(this, EventArgs.Empty);
        }
    }

    // ── Command handlers ──

    private async Task OnGrantMicrophoneAsync()
    {
        // Guards the command while a request is still running; the CanExecute lambdas read IsBusy
        // too, so this also covers a tap that arrives before CanExecute is re-queried.
        if (IsBusy) return;

        await ExecuteAsync(async () =>
        {
            // Re-check first: if the user has already denied (or restricted)
            // the permission, asking again does nothing on iOS (once denied
            // it's permanent), and on Android it silently no-ops after the
            // second denial. Deep-link to Settings instead so the user can
            // flip the toggle.
            if (MicrophoneStatus == AppPermissionStatus.Denied)
            {
                // A Denied row never re-prompts; the button already reads "Open Settings" here,
                // and the status only changes through RefreshAsync when the page reappears.
                _permissionService.OpenAppSettings();
                return;
            }

            var status = await _permissionService.RequestMicrophoneAsync();
            MicrophoneStatus = status;

            // Checked against the row's new value plus the other row's last known value; if the
            // other row is stale, the event waits until the next RefreshAsync.
            if (status == AppPermissionStatus.Granted && NotificationStatus == AppPermissionStatus.Granted)
            {
                AllGrantedChanged?.Invoke(this, EventArgs.Empty);
            }
        }, "GrantMicrophone", false);
    }

    private async Task OnGrantNotificationsAsync()
    {
        if (IsBusy) return;

        await ExecuteAsync(async () =>
        {
            // Same rule as the microphone row, but this opens the notification settings screen
            // instead of the general app settings.
            if (NotificationStatus == AppPermissionStatus.Denied)
            {
                _permissionService.OpenNotificationSettings();
                return;
            }

            var status = await _permissionService.RequestNotificationsAsync();
            NotificationStatus = status;

            if (status == AppPermissionStatus.Granted && MicrophoneStatus == AppPermissionStatus.Granted)
            {
                AllGrantedChanged?.Invoke(this, EventArgs.Empty);
            }
        }, "GrantNotifications", false);
    }

    // ── Helpers ──

    private string StatusLabelFor(AppPermissionStatus status) => status switch
    {
        AppPermissionStatus.Granted => _localization.GetString("Permissions_StatusGranted"),
        AppPermissionStatus.Denied => _localization.GetString("Permissions_StatusDenied"),
        _ => _localization.GetString("Permissions_StatusNotSet"),
    };

    /// <summary>
    /// Any state other than Denied, including not yet set, offers the in-app prompt; only Denied
    /// switches the button to settings.
    /// </summary>
    private string ActionLabelFor(AppPermissionStatus status) => status switch
    {
        AppPermissionStatus.Denied => _localization.GetString("Permissions_OpenSettings"),
        _ => _localization.GetString("Permissions_Continue"),
    };
}
