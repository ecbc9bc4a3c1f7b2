/*
 * Backs a MAUI Shell page that shows and changes the CRM link of one SIP account, which arrives
 * through the navigation query key "account". LoadCrmStatusAsync copies the status from
 * ICrmService into the connection properties; setting Account does not call it. The HubSpot and
 * Zoho commands start an OAuth flow and then poll that status until it reports connected or 60
 * seconds pass. The test and disconnect commands use the same Account id. Each command sets
 * IsLoading around its service calls, and one polling CancellationTokenSource is shared by the
 * connect commands and StopPolling.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Extensions.Logging;
using Softphone.Desktop.Views;
using Softphone.Shared.Models;
using Softphone.Shared.Services.Interfaces;

namespace Softphone.Desktop.ViewModels;

[QueryProperty(nameof(Account), "account")]
public partial class CrmIntegrationViewModel : ObservableObject
{
    private readonly ICrmService _crmService;
    /// <summary>
    /// Optional, and every log call uses ?., so a null logger only means nothing is logged.
    /// </summary>
    private readonly ILogger<CrmIntegrationViewModel>? _logger;

    /// <summary>
    /// Filled by Shell from the "account" query; the generated setter runs OnAccountChanged.
    /// </summary>
    [ObservableProperty]
    private SipAccount? _account;

    [ObservableProperty]
    private bool _isLoading;

    [ObservableProperty]
    private bool _isConnected;

    [ObservableProperty]
    private string? _connectedProvider;

    [ObservableProperty]
    private string? _connectedEmail;

    [ObservableProperty]
    private DateTime? _connectedAt;

    [ObservableProperty]
    private string _accountDisplayName = string.Empty;

    /// <summary>
    /// Owned by this view model and used for at most one polling loop at a time; it is replaced by
    /// each new poll and cleared by StopPolling.
    /// </summary>
    private CancellationTokenSource? _pollingCancellationTokenSource;

    public CrmIntegrationViewModel(
        ICrmService crmService,
        ILogger<CrmIntegrationViewModel>? logger = null)
    {
        _crmService = crmService ?? throw new ArgumentNullException(nameof(crmService));
        _logger = logger;
    }

    /// <summary>
    /// A null account leaves the previous display name in place; otherwise AccountName is shown,
    /// falling back to Username when it is null.
    /// </summary>
    partial void OnAccountChanged(SipAccount? value)
    {
        if (value != null)
        {
            AccountDisplayName = value.AccountName ?? value.Username;
        }
    }

    /// <summary>
    /// Returns without a call or an IsLoading change when Account is null.
    /// </summary>
    public async Task LoadCrmStatusAsync()
    {
        if (Account == null)
            return;

        try
        {
            IsLoading = true;

            var status = await _crmService.GetCrmStatusAsync(Account.Id);

            // A null status counts as disconnected, and all four fields are cleared so values from
            // an earlier load do not linger.
            if (status != null && status.IsConnected)
            {
                IsConnected = true;
                ConnectedProvider = status.Provider;
                ConnectedEmail = status.CrmUserEmail;
                ConnectedAt = status.ConnectedAt;
            }
            else
            {
                IsConnected = false;
                ConnectedProvider = null;
                ConnectedEmail = null;
                ConnectedAt = null;
            }
        }
        catch (Exception ex)
        {
            _logger?.LogError(ex, "Error loading CRM status");
            // Failures reach the user as an alert; the finally block still clears IsLoading.
            await Shell.Current.DisplayAlert("Error", $"Failed to load CRM status: {ex.Message}", "OK");
        }
        finally
        {
            IsLoading = false;
        }
    }

    /// <summary>
    /// Exposed as ConnectToHubSpotCommand. Polling is awaited, so IsLoading stays true until OAuth
    /// completes, polling is cancelled or the 60-second window ends.
    /// </summary>
    [RelayCommand]
    private async Task ConnectToHubSpot()
    {
        if (Account == null)
            return;

        try
        {
            IsLoading = true;

            // Initiate OAuth flow
            await _crmService.ConnectToCrmAsync(Account.Id, "HubSpot");

            _logger?.LogInformation("HubSpot OAuth flow initiated for account {AccountId}", Account.Id);

            // Start polling for OAuth completion
            await StartPollingForOAuthCompletionAsync();
        }
        catch (Exception ex)
        {
            _logger?.LogError(ex, "Error connecting to HubSpot");
            await Shell.Current.DisplayAlert("Error", $"Failed to connect to HubSpot: {ex.Message}", "OK");
        }
        finally
        {
            IsLoading = false;
        }
    }

    /// <summary>
    /// Same flow as ConnectToHubSpot, with the provider string "Zoho".
    /// </summary>
    [RelayCommand]
    private async Task ConnectToZoho()
    {
        if (Account == null)
            return;

        try
        {
            IsLoading = true;

            // Initiate OAuth flow
            await _crmService.ConnectToCrmAsync(Account.Id, "Zoho");

            _logger?.LogInformation("Zoho OAuth flow initiated for account {AccountId}", Account.Id);

            // Start polling for OAuth completion
            await StartPollingForOAuthCompletionAsync();
        }
        catch (Exception ex)
        {
            _logger?.LogError(ex, "Error connecting to Zoho");
            await Shell.Current.DisplayAlert("Error", $"Failed to connect to Zoho: {ex.Message}", "OK");
        }
        finally
        {
            IsLoading = false;
        }
    }

    [RelayCommand]
    private async Task TestConnection()
    {
        if (Account == null)
            return;

        try
        {
            IsLoading = true;

            var success = await _crmService.TestConnectionAsync(Account.Id);

            // Both alerts name ConnectedProvider, so they rely on an earlier status load having
            // filled it.
            if (success)
            {
                await Shell.Current.DisplayAlert("Success", $"Connection to {ConnectedProvider} is working correctly!", "OK");
            }
            else
            {
                await Shell.Current.DisplayAlert("Error", $"Connection to {ConnectedProvider} failed. You may need to reconnect.", "OK");
            }
        }
        catch (Exception ex)
        {
            _logger?.LogError(ex, "Error testing CRM connection");
            await Shell.Current.DisplayAlert("Error", $"Failed to test connection: {ex.Message}", "OK");
        }
        finally
        {
            IsLoading = false;
        }
    }

    [RelayCommand]
    private async Task Disconnect()
    {
        if (Account == null)
            return;

        // The confirmation comes before any service call, so choosing Cancel leaves both the state
        // and the remote link unchanged.
        var confirmed = await Shell.Current.DisplayAlert(
            "Disconnect CRM",
            $"Are you sure you want to disconnect from {ConnectedProvider}?",
            "Disconnect",
            "Cancel");

        if (!confirmed)
            return;

        try
        {
            IsLoading = true;

            await _crmService.DisconnectFromCrmAsync(Account.Id);

            // This alert runs before the reload because the reload clears ConnectedProvider once
            // the account reports disconnected.
            await Shell.Current.DisplayAlert("Success", $"Disconnected from {ConnectedProvider}", "OK");

            // Reload status
            await LoadCrmStatusAsync();
        }
        catch (Exception ex)
        {
            _logger?.LogError(ex, "Error disconnecting from CRM");
            await Shell.Current.DisplayAlert("Error", $"Failed to disconnect: {ex.Message}", "OK");
        }
        finally
        {
            // The nested LoadCrmStatusAsync has already reset IsLoading in its own finally; this
            // sets it again to false.
            IsLoading = false;
        }
    }

    /// <summary>
    /// Polls for OAuth completion by checking CRM status at regular intervals.
    /// Uses a 2-second polling interval and stops after 60 seconds or when connection is complete.
    /// </summary>
    private async Task StartPollingForOAuthCompletionAsync()
    {
        if (Account == null)
            return;

        // Cancel any existing polling operation
        _pollingCancellationTokenSource?.Cancel();
        _pollingCancellationTokenSource?.Dispose();
        // The old source is cancelled before it is disposed, so a loop started by an earlier
        // connect stops at its next delay or check.
        _pollingCancellationTokenSource = new CancellationTokenSource();

        var cancellationToken = _pollingCancellationTokenSource.Token;
        var pollingInterval = TimeSpan.FromSeconds(2);
        var maxPollingDuration = TimeSpan.FromSeconds(60);
        var startTime = DateTime.UtcNow;

        _logger?.LogInformation("Starting OAuth completion polling for account {AccountId}", Account.Id);

        var firstIteration = true;

        try
        {
            // The first check runs at once and later ones follow 2-second delays. If calls return
            // instantly, that is checks at 0, 2, … 60 seconds, about 31, because the time limit is
            // tested only before each delay.
            while (DateTime.UtcNow - startTime < maxPollingDuration)
            {
                if (cancellationToken.IsCancellationRequested)
                {
                    break;
                }

                // Only delay after the first check to avoid blocking unnecessarily
                if (!firstIteration)
                {
                    // The delay watches the token, so cancelling during it throws
                    // OperationCanceledException, which the outer catch handles quietly.
                    await Task.Delay(pollingInterval, cancellationToken);
                }

                firstIteration = false;

                try
                {
                    // Check current CRM status
                    var status = await _crmService.GetCrmStatusAsync(Account.Id);

                    if (status != null && status.IsConnected)
                    {
                        // Connection successful - update UI
                        _logger?.LogInformation("CRM OAuth completed for {Provider}", status.Provider);

                        // The property updates and the success alert run through MainThread, so
                        // the UI-bound values and the dialog are handled on the main thread.
                        await MainThread.InvokeOnMainThreadAsync(async () =>
                        {
                            IsConnected = true;
                            ConnectedProvider = status.Provider;
                            ConnectedEmail = status.CrmUserEmail;
                            ConnectedAt = status.ConnectedAt;

                            await Shell.Current.DisplayAlert("Success",
                                $"Successfully connected to {status.Provider}!", "OK");
                        });

                        break; // Exit polling loop
                    }
                }
                catch (Exception ex)
                {
                    // A failed check ends only that iteration; the loop retries after the next
                    // interval until the time window closes.
                    _logger?.LogWarning(ex, "Error during OAuth polling (will retry)");
                    // Continue polling - might be a transient error
                }
            }

            // Check if we timed out
            if (DateTime.UtcNow - startTime >= maxPollingDuration && !IsConnected)
            {
                // The timeout alert needs both an elapsed window and IsConnected false. A loop
                // that breaks early on cancellation shows nothing, and an account already marked
                // connected suppresses the alert.
                _logger?.LogWarning("OAuth polling timed out after {Duration} seconds",
                    maxPollingDuration.TotalSeconds);

                await MainThread.InvokeOnMainThreadAsync(async () =>
                {
                    await Shell.Current.DisplayAlert(
                        "Connection Timeout",
                        "The CRM connection is taking longer than expected. Please check the CRM Integration page to verify your connection status.",
                        "OK");
                });
            }
        }
        catch (OperationCanceledException)
        {
            // Polling was cancelled - this is expected behavior
        }
        catch (Exception ex)
        {
            // Other errors are only logged; the calling command's finally then clears IsLoading.
            _logger?.LogError(ex, "Unexpected error during OAuth polling");
        }
    }

    /// <summary>
    /// Stops any active OAuth polling operation.
    /// </summary>
    public void StopPolling()
    {
        // Cancelling first makes a running loop stop at its next check or delay. Setting the field
        // to null stops later calls from touching the disposed source.
        _pollingCancellationTokenSource?.Cancel();
        _pollingCancellationTokenSource?.Dispose();
        _pollingCancellationTokenSource = null;
    }
}
