/*
 * Shows an active call as a modal page: when query attributes arrive, it reuses an
 * ActiveCallViewModel already in BindingContext or builds one from the passed CallViewModel and
 * the injected services, then subscribes to its CallEnded event. CallEnded pops the modal once,
 * guarded by a flag under a lock, and clears the flag if the pop fails. OnDisappearing
 * unsubscribes and disposes the view model only while that flag is set, so a page merely hidden
 * behind another keeps its view model.
 */
using Softphone.Desktop.ViewModels;
using Softphone.Shared.Services;
using Softphone.Shared.Services.Interfaces;
using Softphone.Shared.ViewModels;
using Microsoft.Extensions.Logging;

namespace Softphone.Desktop.Views;

public partial class ActiveCallPage : ContentPage, IQueryAttributable
{
    private readonly SipService? _sipService;
    private readonly CallLifecycleService? _callLifecycleService;
    private readonly IAudioService? _audioService;
    private readonly IStorageService? _storageService;
    private readonly ILogger<ActiveCallViewModel>? _logger;
    /// <summary>
    /// Set when a dismissal starts, under lock(this) in OnCallEnded; OnDisappearing reads it to
    /// decide whether to dispose the view model.
    /// </summary>
    private bool _isDismissing;
    private readonly Guid _pageInstanceId = Guid.NewGuid(); // Diagnostic: track page instances

    /// <summary>
    /// The SIP and lifecycle services are passed with the null-forgiving operator into each
    /// ActiveCallViewModel built here; the audio, storage and logger arguments may be null and are
    /// forwarded unchanged.
    /// </summary>
    public ActiveCallPage(SipService sipService, CallLifecycleService callLifecycleService, IAudioService? audioService = null, IStorageService? storageService = null, ILogger<ActiveCallViewModel>? logger = null)
    {
        InitializeComponent();
        _sipService = sipService;
        _callLifecycleService = callLifecycleService;
        _audioService = audioService;
        _storageService = storageService;
        _logger = logger;
        _logger?.LogDebug("ActiveCallPage created (instance {InstanceId})", _pageInstanceId);
    }

    private void OnCallEnded(object? sender, EventArgs e)
    {
        // Prevent multiple dismiss calls on the SAME page instance
        lock (this)
        {
            if (_isDismissing)
            {
                _logger?.LogWarning("Already dismissing this ActiveCallPage, ignoring duplicate dismiss request");
                return;
            }
            _isDismissing = true;
        }

        try
        {
            _logger?.LogInformation("Dismissing active call page (instance {InstanceId})", _pageInstanceId);

            // Navigation is queued onto the UI thread because the thread that raises CallEnded is
            // not fixed by this page.
            MainThread.BeginInvokeOnMainThread(async () =>
            {
                try
                {
                    // Pop modal - this should be called on the page that's currently showing
                    await Navigation.PopModalAsync(animated: false);
                }
                catch (Exception ex)
                {
                    _logger?.LogError(ex, "Error dismissing active call page (instance {InstanceId})", _pageInstanceId);
                    lock (this)
                    {
                        // Clearing the flag lets a later CallEnded retry the pop and stops
                        // OnDisappearing from disposing a view model that is still shown.
                        _isDismissing = false; // Allow retry if needed
                    }
                }
            });
        }
        catch (Exception ex)
        {
            _logger?.LogError(ex, "Error dismissing active call page");
            lock (this)
            {
                _isDismissing = false;
            }
        }
    }

    public void ApplyQueryAttributes(IDictionary<string, object> query)
    {
        // First, check if BindingContext is already set
        if (BindingContext is ActiveCallViewModel vm)
        {
            vm.CallEnded += OnCallEnded;
            return;
        }

        // Only a CallViewModel stored under the "CallViewModel" key is accepted; a missing key or
        // a value of any other type reaches the warning below.
        if (query.TryGetValue("CallViewModel", out var callVmObj))
        {
            if (callVmObj is CallViewModel callVm)
            {
                _logger?.LogInformation("Creating ActiveCallViewModel for call {CallId}", callVm.CallId);
                var viewModel = new ActiveCallViewModel(callVm, _sipService!, _callLifecycleService!, _audioService, _storageService, _logger);
                viewModel.CallEnded += OnCallEnded;
                BindingContext = viewModel;
                return;
            }
        }

        _logger?.LogWarning("CallViewModel not found in query parameters and BindingContext not set");
    }

    protected override void OnDisappearing()
    {
        base.OnDisappearing();
        // Only clean up if we're explicitly dismissing (call ended properly)
        // Don't cleanup if navigation is just in the background (e.g., modal being obscured)
        if (_isDismissing)
        {
            _logger?.LogDebug("Disposing ActiveCallViewModel for instance {InstanceId}", _pageInstanceId);
            // Unsubscribing before Dispose drops the view model's reference to this page's
            // handler.
            if (BindingContext is ActiveCallViewModel viewModel)
            {
                viewModel.CallEnded -= OnCallEnded;
                viewModel.Dispose();
            }
        }
    }
}
