/*
 * Shows and changes the CRM link of one SIP account. Shell navigation passes the account as the
 * "account" query parameter, and OnAccountChanged then sets the display name and starts a status
 * load. Each connect command asks ICrmService to start an OAuth flow for a provider, then polls
 * the status every two seconds until it is connected, cancelled or out of attempts. Disconnect
 * asks for confirmation before clearing the state. Errors are logged when a logger exists and
 * shown as Shell alerts, and IsLoading is raised during each operation and cleared in a finally
 * block.
 */
namespace Softphone.Mobile.Core.ViewModels;

using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Extensions.Logging;
using Microsoft.Maui.Controls;
using Softphone.Shared.Models;
using Softphone.Shared.Services.Interfaces;

/// <summary>
/// ViewModel for CRM Integration page.
/// </summary>
[QueryProperty(nameof(Account), "account")]
public partial class CrmIntegrationViewModel : ObservableObject
{
    /// <summary>
    /// Required; the constructor throws ArgumentNullException when it is null.
    /// </summary>
    private readonly ICrmService _crmService;
    /// <summary>
    /// Optional; every log call uses ?. so a null logger just skips logging.
    /// </summary>
    private readonly ILogger<CrmIntegrationViewModel>? _logger;

    /// <summary>
    /// The generated setter calls OnAccountChanged, which is what triggers the first status load.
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

    /// <summary>
    /// Holds AccountName, or Username when AccountName is null.
    /// </summary>
    [ObservableProperty]
    private string _accountDisplayName = string.Empty;

    /// <summary>
    /// Shared by StartPollingForOAuthCompletionAsync and StopPolling so either can end the running
    /// poll.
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
    /// Load CRM connection status for the account.
    /// </summary>
    public async Task LoadCrmStatusAsync()
    {
        // With no account nothing happens, and IsLoading is left untouched.
        if (Account == null) return;

        try
        {
            IsLoading = true;

            var status = await _crmService.GetCrmStatusAsync(Account.Id);
            // A null status and a disconnected status are handled alike: all four fields are
            // cleared so no earlier provider data stays visible.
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
            // The error is shown rather than rethrown, so callers such as OnAccountChanged never
            // see it.
            await Shell.Current.DisplayAlertAsync(
                "Error",
                $"Failed to load CRM status: {ex.Message}",
                "OK");
        }
        finally
        {
            IsLoading = false;
        }
    }

    /// <summary>
    /// Connect to HubSpot via OAuth.
    /// </summary>
    [RelayCommand]
    private async Task ConnectToHubSpot()
    {
        if (Account == null) return;

        try
        {
            IsLoading = true;

            // This call only starts the OAuth flow; completion is detected by the polling awaited
            // below, and this method's finally waits until that polling returns.
            await _crmService.ConnectToCrmAsync(Account.Id, "HubSpot");
            _logger?.LogInformation("HubSpot OAuth flow initiated for account {AccountId}", Account.Id);

            // Start polling for OAuth completion
            await StartPollingForOAuthCompletionAsync();
        }
        catch (Exception ex)
        {
            _logger?.LogError(ex, "Error connecting to HubSpot");
            await Shell.Current.DisplayAlertAsync(
                "Error",
                $"Failed to connect to HubSpot: {ex.Message}",
                "OK");
        }
        finally
        {
            IsLoading = false;
        }
    }

    /// <summary>
    /// Connect to Zoho via OAuth.
    /// </summary>
    [RelayCommand]
    private async Task ConnectToZoho()
    {
        if (Account == null) return;

        try
        {
            IsLoading = true;

            // Same flow as HubSpot with the provider name "Zoho".
            await _crmService.ConnectToCrmAsync(Account.Id, "Zoho");
            _logger?.LogInformation("Zoho OAuth flow initiated for account {AccountId}", Account.Id);

            // Start polling for OAuth completion
            await StartPollingForOAuthCompletionAsync();
        }
        catch (Exception ex)
        {
            _logger?.LogError(ex, "Error connecting to Zoho");
            await Shell.Current.DisplayAlertAsync(
                "Error",
                $"Failed to connect to Zoho: {ex.Message}",
                "OK");
        }
        finally
        {
            IsLoading = false;
        }
    }

    /// <summary>
    /// Disconnect from CRM.
    /// </summary>
    [RelayCommand]
    private async Task Disconnect()
    {
        if (Account == null) return;

        // Asks before any service call; a null ConnectedProvider shows as a blank in the message.
        var confirmed = await Shell.Current.DisplayAlertAsync(
            "Disconnect CRM",
            $"Are you sure you want to disconnect {ConnectedProvider}?",
            "Yes",
            "No");

        if (!confirmed) return;

        try
        {
            IsLoading = true;

            // The local fields are cleared only after this call succeeds; if it throws, the
            // connected state stays as it was.
            await _crmService.DisconnectFromCrmAsync(Account.Id);

            IsConnected = false;
            ConnectedProvider = null;
            ConnectedEmail = null;
            ConnectedAt = null;

            _logger?.LogInformation("CRM disconnected for account {AccountId}", Account.Id);
        }
        catch (Exception ex)
        {
            _logger?.LogError(ex, "Error disconnecting CRM");
            await Shell.Current.DisplayAlertAsync(
                "Error",
                $"Failed to disconnect: {ex.Message}",
                "OK");
        }
        finally
        {
            IsLoading = false;
        }
    }

    /// <summary>
    /// Poll for OAuth completion.
    /// </summary>
    private async Task StartPollingForOAuthCompletionAsync()
    {
        // Cancel any existing polling
        _pollingCancellationTokenSource?.Cancel();
        // The previous source is cancelled before being replaced, so an older poll stops at its
        // next Task.Delay.
        _pollingCancellationTokenSource = new CancellationTokenSource();

        var cancellationToken = _pollingCancellationTokenSource.Token;

        try
        {
            // Poll every 2 seconds for up to 5 minutes
            var maxAttempts = 150; // 150 * 2 = 300 seconds (5 minutes)
            var attempt = 0;

            while (attempt < maxAttempts && !cancellationToken.IsCancellationRequested)
            {
                // The wait comes before each check, so the first status query runs about 2 s after
                // starting; cancellation makes Task.Delay throw OperationCanceledException.
                await Task.Delay(2000, cancellationToken);
                attempt++;

                // Once connected, LoadCrmStatusAsync reads the status again to fill the bound
                // fields before the success alert.
                var status = await _crmService.GetCrmStatusAsync(Account!.Id);
                if (status != null && status.IsConnected)
                {
                    // OAuth completed successfully
                    await LoadCrmStatusAsync();

                    await Shell.Current.DisplayAlertAsync(
                        "Success",
                        $"Successfully connected to {status.Provider}!",
                        "OK");

                    break;
                }
            }

            // Attempt reaches 150 when the loop ran out of attempts.
            if (attempt >= maxAttempts)
            {
                _logger?.LogWarning("OAuth polling timed out");
                await Shell.Current.DisplayAlertAsync(
                    "Timeout",
                    "The connection process timed out. Please try again.",
                    "OK");
            }
        }
        catch (OperationCanceledException)
        {
            // Cancellation ends the poll quietly, with no alert.
            _logger?.LogInformation("OAuth polling cancelled");
        }
        catch (Exception ex)
        {
            // Other errors are only logged here, so the connect command's catch never sees them.
            _logger?.LogError(ex, "Error polling for OAuth completion");
        }
    }

    /// <summary>
    /// Stop OAuth polling.
    /// </summary>
    public void StopPolling()
    {
        // Does nothing if no poll has started.
        _pollingCancellationTokenSource?.Cancel();
    }

    partial void OnAccountChanged(SipAccount? value)
    {
        if (value != null)
        {
            AccountDisplayName = value.AccountName ?? value.Username;
            // Fire-and-forget; LoadCrmStatusAsync catches its own exceptions. When the value is
            // null, the previous name and status stay as they were.
            _ = LoadCrmStatusAsync();
        }
    }
}
