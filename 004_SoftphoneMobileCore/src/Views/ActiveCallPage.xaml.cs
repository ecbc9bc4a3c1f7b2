using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Softphone.Mobile.Core.Services;
using Softphone.Shared.Services;
using Softphone.Shared.Services.Interfaces;
using Softphone.Shared.ViewModels;

namespace Softphone.Mobile.Core.Views;

/// <summary>
/// Active call page
/// </summary>
public partial class ActiveCallPage : ContentPage, IQueryAttributable
{
    private readonly ILogger<ActiveCallPage>? _logger;
    private readonly ActiveCallViewModel _viewModel;
    private readonly IPlatformContactService? _contactService;
    private readonly IContactNameResolver? _nameResolver;
    private readonly CallLifecycleService? _callLifecycleService;
    private readonly ITokenManager? _tokenManager;
    private bool _isModalActive;

    public ActiveCallPage(
        ActiveCallViewModel viewModel,
        ILogger<ActiveCallPage>? logger = null,
        IPlatformContactService? contactService = null,
        IContactNameResolver? nameResolver = null,
        CallLifecycleService? callLifecycleService = null,
        ITokenManager? tokenManager = null)
    {
        InitializeComponent();

        _logger = logger;
        _viewModel = viewModel;
        _contactService = contactService;
        _nameResolver = nameResolver;
        _callLifecycleService = callLifecycleService;
        _tokenManager = tokenManager;

        // Set the binding context directly to the injected ViewModel
        BindingContext = viewModel;
    }

    public void ApplyQueryAttributes(IDictionary<string, object> query)
    {
        // Handle CallViewModel parameter directly
        try
        {
            if (query.TryGetValue("CallViewModel", out var callViewModelObj) &&
                callViewModelObj is CallViewModel callViewModel)
            {
                _logger?.LogInformation("[ActiveCallPage] Received CallViewModel - CallId: {CallId}, Number: {Number}",
                    callViewModel.CallId, callViewModel.Number);
                _viewModel.CallViewModel = callViewModel;
                
                // Perform contact lookup for caller name
                _ = PerformContactLookupAsync(callViewModel);
            }
            else if (_viewModel.CallViewModel == null)
            {
                // Only warn if we don't already have a ViewModel set
                _logger?.LogWarning("[ActiveCallPage] No CallViewModel in navigation parameters and none set. Type: {Type}",
                    callViewModelObj?.GetType().Name ?? "null");
            }
        }
        catch (Exception ex)
        {
            _logger?.LogError(ex, "[ActiveCallPage] Error applying query attributes");
        }
    }

    /// <summary>
    /// Performs contact lookup for the caller to update the display name.
    /// </summary>
    private async Task PerformContactLookupAsync(CallViewModel callViewModel)
    {
        // Caller-name lookup via the shared IContactNameResolver, scoped to the
        // call's phone system when it can be determined.
        // Falls back to IPlatformContactService.FastLookup if the resolver
        // isn't available or finds no name.
        try
        {
            // Without a number there is nothing to match on, so the display name is left as it is.
            if (string.IsNullOrEmpty(callViewModel.Number))
            {
                _logger?.LogDebug("[ActiveCallPage] No phone number available for caller-name lookup");
                return;
            }

            var lookupStart = DateTime.UtcNow;
            Guid? phoneSystemId = null;
            // A scoped lookup needs both services plus an account for this call; if any is
            // missing, phoneSystemId stays null and the resolver searches every phone system.
            if (_callLifecycleService is not null && _tokenManager is not null)
            {
                var accountId = _callLifecycleService.GetCallAccountId(callViewModel.CallId);
                if (accountId.HasValue)
                {
                    try
                    {
                        var ctx = await _tokenManager.GetExtensionContextAsync(accountId.Value);
                        phoneSystemId = ctx?.PhoneSystemId;
                    }
                    catch (Exception ex)
                    {
                        // A failed context fetch is not fatal: the lookup carries on unscoped
                        // instead of giving up on the caller name.
                        _logger?.LogDebug(ex, "[ActiveCallPage] Could not resolve phone system for scoped lookup — falling back to all-systems");
                    }
                }
            }

            string? resolvedName = null;
            if (_nameResolver is not null)
            {
                resolvedName = await _nameResolver.ResolveNameAsync(callViewModel.Number, phoneSystemId);
            }
            // An empty string from the resolver counts the same as no match, so the on-device
            // contacts are still tried.
            if (string.IsNullOrEmpty(resolvedName) && _contactService is not null)
            {
                var legacy = await _contactService.FastLookupByPhoneNumberAsync(callViewModel.Number);
                if (!string.IsNullOrEmpty(legacy?.DisplayName))
                    resolvedName = legacy.DisplayName;
            }

            // Covers the scope fetch plus both lookups, so the logged time is the full cost of
            // finding the name.
            var totalDurationMs = (DateTime.UtcNow - lookupStart).TotalMilliseconds;

            if (!string.IsNullOrEmpty(resolvedName))
            {
                _logger?.LogInformation(
                    "[ActiveCallPage] Caller-name match for {PhoneNumber}: '{DisplayName}' in {Duration}ms",
                    callViewModel.Number, resolvedName, totalDurationMs);
                callViewModel.SetDisplayName(resolvedName);
            }
            else
            {
                _logger?.LogDebug(
                    "[ActiveCallPage] No matching contact/directory entry for {PhoneNumber} in {Duration}ms",
                    callViewModel.Number, totalDurationMs);
            }
        }
        catch (Exception ex)
        {
            _logger?.LogError(ex, "[ActiveCallPage] Error during contact lookup");
        }
    }

    protected override void OnAppearing()
    {
        base.OnAppearing();

        // Reset modal flag when returning to page
        _isModalActive = false;

        // Hide tab bar for full-screen call experience
        Shell.SetTabBarIsVisible(this, false);

        // Subscribe to transfer picker event
        _viewModel.ShowTransferPickerRequested += OnShowTransferPickerRequested;

        // Resume the ViewModel
        _viewModel.Resume();
    }

    protected override void OnDisappearing()
    {
        base.OnDisappearing();

        // Unsubscribe from transfer picker event
        _viewModel.ShowTransferPickerRequested -= OnShowTransferPickerRequested;

        // Only cleanup and restore tab bar if we're not showing a modal
        if (!_isModalActive)
        {
            // Cleanup the ViewModel
            _viewModel.Cleanup();

            // Restore tab bar visibility when leaving the call page
            Shell.SetTabBarIsVisible(this, true);
        }
    }

    /// <summary>
    /// Handles the ShowTransferPickerRequested event from the ViewModel.
    /// Resolves TransferPickerPage from DI and pushes it as a modal page.
    /// </summary>
    private async void OnShowTransferPickerRequested(object? sender, Guid? accountId)
    {
        _logger?.LogInformation("[ActiveCallPage] Opening transfer picker for account {AccountId}", accountId);

        try
        {
            // Resolved from the page's own handler services, so this yields null until the page
            // has a handler; GetRequiredService throws only when the services exist but lack a
            // registration.
            var transferPickerPage = Handler?.MauiContext?.Services.GetRequiredService<TransferPickerPage>();
            if (transferPickerPage is null)
            {
                _logger?.LogError("[ActiveCallPage] TransferPickerPage could not be resolved from DI (Handler={HandlerNull}, MauiContext={ContextNull})",
                    Handler is null, Handler?.MauiContext is null);
                return;
            }

            // The returned task is not awaited, so the modal can appear before the
            // account-specific setup finishes, and any failure inside it is not caught here.
            transferPickerPage.InitializeForAccountAsync(accountId);

            // Set before the push because pushing a modal raises OnDisappearing on this page; with
            // the flag already true, that handler keeps the view model alive and the tab bar
            // hidden while the picker is in front of the call.
            _isModalActive = true;
            _logger?.LogInformation("[ActiveCallPage] Pushing TransferPickerPage as modal");
            await Navigation.PushModalAsync(transferPickerPage);
            _logger?.LogInformation("[ActiveCallPage] TransferPickerPage modal push complete");
        }
        catch (Exception ex)
        {
            // Cleared on failure so the next OnDisappearing still cleans up the view model and
            // restores the tab bar, since no modal is showing.
            _isModalActive = false;
            _logger?.LogError(ex, "[ActiveCallPage] Failed to open transfer picker");
        }
    }
}
