/*
 * Shows an incoming-call screen bound to an injected view model and takes the call to display from
 * Shell navigation query parameters. While visible, the page hides the shell tab bar; when it
 * disappears, it cleans up the view model and shows the tab bar again.
 */
using Microsoft.Extensions.Logging;
using Softphone.Shared.ViewModels;

namespace Softphone.Mobile.Core.Views;

public partial class IncomingCallPage : ContentPage, IQueryAttributable
{
    private readonly ILogger<IncomingCallPage>? _logger;
    private readonly IncomingCallViewModel _viewModel;

    public IncomingCallPage(IncomingCallViewModel viewModel, ILogger<IncomingCallPage>? logger = null)
    {
        InitializeComponent();
        _logger = logger;
        _viewModel = viewModel;
        BindingContext = viewModel;
    }

    public void ApplyQueryAttributes(IDictionary<string, object> query)
    {
        try
        {
            // A CallViewModel under the "CallViewModel" key replaces the current one. A missing
            // key or a value of another type keeps any call already set, and a warning is logged
            // only when none is set.
            if (query.TryGetValue("CallViewModel", out var callViewModelObj))
            {
                if (callViewModelObj is CallViewModel callViewModel)
                {
                    _logger?.LogInformation("[IncomingCallPage] Received CallViewModel - CallId: {CallId}, From: {From}",
                        callViewModel.CallId, callViewModel.Number);
                    _viewModel.CallViewModel = callViewModel;
                    return;
                }
            }

            // Log if CallViewModel wasn't provided or was wrong type
            if (_viewModel.CallViewModel == null)
            {
                _logger?.LogWarning("[IncomingCallPage] No CallViewModel in navigation parameters and none set. Type: {Type}",
                    callViewModelObj?.GetType().Name ?? "null");
            }
        }
        catch (Exception ex)
        {
            _logger?.LogError(ex, "[IncomingCallPage] Error applying query attributes");
        }
    }

    protected override void OnAppearing()
    {
        base.OnAppearing();
        Shell.SetTabBarIsVisible(this, false);
    }

    protected override void OnDisappearing()
    {
        base.OnDisappearing();
        // This runs on every disappearance, including each time the page is left.
        _viewModel.Cleanup();
        Shell.SetTabBarIsVisible(this, true);
    }
}
