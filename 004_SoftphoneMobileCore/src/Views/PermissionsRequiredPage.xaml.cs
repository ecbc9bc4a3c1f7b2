using Softphone.Mobile.Core.ViewModels;
using Microsoft.Extensions.Logging;

namespace Softphone.Mobile.Core.Views;

/// <summary>
/// Hard gate shown when a required OS permission (microphone or
/// notifications) has not been granted. Reached via a
/// Shell absoluteRouteName whose target becomes the Shell's detail
/// content — Shell renders //login, //change-password, //main autonomously
/// and shows only the //permissions page on top. See #1769 / #1770.
///
/// The page auto-dismisses via Shell.GoToAsync("//main") the moment
/// PermissionsRequiredViewModel.AllGranted flips true (e.g. user
/// granted in system Settings and foregrounded the app).
/// </summary>
public partial class PermissionsRequiredPage : ContentPage
{
    private readonly PermissionsRequiredViewModel _viewModel;
    private readonly ILogger<PermissionsRequiredPage>? _logger;
    private EventHandler? _windowActivatedHandler;
    /// <summary>
    /// Set once a dismissal starts, so repeated AllGrantedChanged events queue only one navigation.
    /// It is cleared only when that navigation throws.
    /// </summary>
    private bool _isDismissing;

    public PermissionsRequiredPage(
        PermissionsRequiredViewModel viewModel,
        ILogger<PermissionsRequiredPage>? logger = null)
    {
        InitializeComponent();
        _viewModel = viewModel;
        _logger = logger;
        BindingContext = _viewModel;
        // Subscribed once for the page's lifetime rather than per appearance. It is removed only
        // when a dismissal begins.
        _viewModel.AllGrantedChanged += OnAllGrantedChanged;
    }

    protected override void OnAppearing()
    {
        base.OnAppearing();
        // Kick a refresh every time the page re-appears. Covers both:
        //   - Initial mount (Shell pushes //permissions after gate trips).
        //   - Return from system Settings (OnAppearing fires after the
        //     foreground transition completes on MAUI).
        _viewModel.RefreshAsync();

        // Subscribe to Window.Activated when the page is hosted in a
        // MAUI Window. Redundant with OnAppearing for most transitions
        // but free belt-and-suspenders — ensures the dismiss wake-up
        // catches scenarios where MAUI's Appearing lifecycle is
        // skipped (e.g. some native-activity round-trips on Android).
        if (Window is { } window)
        {
            // Keep the delegate instance so UnhookWindow can remove the same one that was added.
            _windowActivatedHandler = OnWindowActivated;
            window.Activated += _windowActivatedHandler;
        }
    }

    protected override void OnDisappearing()
    {
        base.OnDisappearing();
        // A hidden page should not react to window activation, so the Activated handler goes when
        // the page disappears.
        UnhookWindow();
    }

    protected override bool OnBackButtonPressed()
    {
        // Hardware back (Android) / swipe-back would pop the page
        // since it's a same-page route on Shell. Block it so the user
        // can't bypass the gate by accident. Settings deep-link in
        // the CTA leaves the app foregrounded — OnAppearing fires
        // again in that case and triggers a fresh permission poll.
        return true; // Handled — suppress the default pop.
    }

    private void UnhookWindow()
    {
        // Window may already be null once the page is detached. The field is still cleared below,
        // so later calls do nothing.
        if (Window is { } window && _windowActivatedHandler is { } handler)
        {
            window.Activated -= handler;
        }
        _windowActivatedHandler = null;
    }

    private void OnWindowActivated(object? sender, EventArgs e)
    {
        // Fire-and-forget, like the OnAppearing refresh. Any resulting grant is reported through
        // AllGrantedChanged, not here.
        _viewModel.RefreshAsync();
    }

    private void OnAllGrantedChanged(object? sender, EventArgs e)
    {
        if (_isDismissing)
        {
            return;
        }
        _isDismissing = true;

        // The event may be raised from a background refresh, and Shell navigation must run on the
        // UI thread.
        MainThread.BeginInvokeOnMainThread(async () =>
        {
            try
            {
                // Unhook the AllGrantedChanged subscription before
                // navigating so a mid-transition re-evaluation in the
                // VM (e.g. a WAV-report side effect racing ahead of
                // the navigation) can't re-fire this handler. See
                // #1811 review comment 3080404412.
                _viewModel.AllGrantedChanged -= OnAllGrantedChanged;

                // Unhook the window.Activated subscription before
                // navigating away from the page. The Window.Activated
                // handler is subscribed in OnAppearing; the permission-
                // return round-trip (Settings → toggle grant → foreground)
                // can fire Activated between _isDismissing = true and the
                // page actually disappearing. Leaving the subscription live
                // meant _viewModel.RefreshAsync() could fire a GetStatuses
                // round-trip mid-navigation. Belt-and-suspenders alongside
                // the AllGrantedChanged unhook above. See #1811 review
                // comment 4213910346.
                UnhookWindow();

                // The absolute route "//main" swaps the Shell content rather than pushing onto
                // this page's stack.
                await Shell.Current.GoToAsync("//main");
                _logger?.LogInformation(
                    "[Permissions] All granted — gate dismissed");
            }
            catch (Exception ex)
            {
                // Navigation can fail during rapid double-fire or
                // teardown — the next AllGranted flag flip re-triggers.
                _logger?.LogWarning(ex,
                    "[Permissions] Failed to dismiss gate after grant");
                // Let a later AllGrantedChanged attempt the dismissal again. That event is only
                // handled if the page is still subscribed.
                _isDismissing = false;
            }
        });
    }
}
