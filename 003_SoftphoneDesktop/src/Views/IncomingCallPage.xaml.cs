/*
 * Shows an incoming call as a modal page and closes that page when the call is answered or
 * declined. ApplyQueryAttributes reuses a bound IncomingCallViewModel, or builds one from a
 * CallViewModel passed in the navigation query, and subscribes to its answer and decline events.
 * Both handlers pop the modal on the main thread. A lock-guarded flag makes a burst of decline
 * events trigger only one pop. OnDisappearing detaches the handlers again.
 */
using Softphone.Shared.ViewModels;
using Microsoft.Extensions.Logging;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Shapes;
using Microsoft.Maui.ApplicationModel;
using Softphone.Desktop.ViewModels;
using Softphone.Shared.Services;
using Softphone.Shared.Services.Interfaces;

namespace Softphone.Desktop.Views;

/// <summary>
/// Incoming call page shown when a call arrives
/// </summary>
public partial class IncomingCallPage : ContentPage, IQueryAttributable
{
    private readonly CallLifecycleService _callLifecycleService;
    private readonly ICrmService? _crmService;
    private readonly IBrowserService? _browserService;
    private readonly ILogger<IncomingCallViewModel>? _logger;
    /// <summary>
    /// Set when a decline starts closing the page so that later decline events return early;
    /// cleared if the pop throws, so a later decline can try again.
    /// </summary>
    private bool _isDismissing = false;
    
    public IncomingCallPage(
        CallLifecycleService callLifecycleService,
        ICrmService? crmService = null,
        IBrowserService? browserService = null,
        ILogger<IncomingCallViewModel>? logger = null)
    {
        InitializeComponent();
        _callLifecycleService = callLifecycleService;
        _crmService = crmService;
        _browserService = browserService;
        _logger = logger;
    }
    
    private void OnCallDeclined(object? sender, EventArgs e)
    {
        // Checking and setting the flag under one lock stops two concurrent decline events from
        // both getting past the check.
        lock (this)
        {
            if (_isDismissing)
            {
                return;
            }
            _isDismissing = true;
        }

        try
        {
            // The pop runs later on the UI thread and this method has already returned by then, so
            // a failed pop is only caught by the inner try.
            MainThread.BeginInvokeOnMainThread(async () =>
            {
                try
                {
                    // Pop modal page
                    await Navigation.PopModalAsync(false);
                }
                catch (Exception ex)
                {
                    _logger?.LogError(ex, "Error dismissing incoming call page after decline");
                    lock (this)
                    {
                        _isDismissing = false;
                    }
                }
            });
        }
        catch (Exception ex)
        {
            _logger?.LogError(ex, "Error handling call decline");
            lock (this)
            {
                _isDismissing = false;
            }
        }
    }
    
    public void ApplyQueryAttributes(IDictionary<string, object> query)
    {
        // With a view model already bound, only the handlers are attached and the query is not
        // read.
        if (BindingContext is IncomingCallViewModel existingViewModel)
        {
            existingViewModel.CallAnswerInitiated += OnCallAnswerInitiated;
            existingViewModel.CallDeclined += OnCallDeclined;
            return;
        }

        // The query must hold a CallViewModel under this key; otherwise the binding context stays
        // unset and the page has no call data to show.
        if (query.TryGetValue("CallViewModel", out var callViewModelObj) && callViewModelObj is CallViewModel callViewModel)
        {
            _logger?.LogInformation("Creating IncomingCallViewModel for call {CallId}", callViewModel.CallId);
            
            // Create IncomingCallViewModel from CallViewModel
            var viewModel = new IncomingCallViewModel(callViewModel, _callLifecycleService, _crmService, _browserService, _logger);
            viewModel.CallAnswerInitiated += OnCallAnswerInitiated;
            viewModel.CallDeclined += OnCallDeclined;
            
            BindingContext = viewModel;
        }
        else
        {
            _logger?.LogWarning("CallViewModel not found in query parameters and BindingContext not set");
        }
    }
    
    private void OnCallAnswerInitiated(object? sender, EventArgs e)
    {
        // Close this modal page now that the call has been answered
        try
        {
            MainThread.BeginInvokeOnMainThread(async () =>
            {
                try
                {
                    // Answering uses no flag, so each CallAnswerInitiated event asks for its own
                    // pop.
                    await Navigation.PopModalAsync(false);
                }
                catch (Exception ex)
                {
                    _logger?.LogError(ex, "Error dismissing incoming call page after answer");
                }
            });
        }
        catch (Exception ex)
        {
            _logger?.LogError(ex, "Error handling call answer initiated");
        }
    }
    
    protected override void OnDisappearing()
    {
        base.OnDisappearing();
        // Detaching here stops the view model from calling back into a page that is no longer
        // shown; a later ApplyQueryAttributes call attaches the handlers again.
        if (BindingContext is IncomingCallViewModel viewModel)
        {
            viewModel.CallAnswerInitiated -= OnCallAnswerInitiated;
            viewModel.CallDeclined -= OnCallDeclined;
        }
    }
}
