/*
 * Keeps an observable list of SIP accounts for the desktop UI in step with the account service and
 * the SIP service, and turns UI commands into calls on those services. LoadAccountsAsync fills the
 * list wholesale, and most commands call it again after changing an account. Event handlers patch
 * single entries in place after moving onto the main thread. The host view does the navigation by
 * setting the OnNavigate callbacks. Cleanup, also reached through Dispose, detaches the three
 * handlers the constructor subscribes.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Extensions.Logging;
using Softphone.Shared.Services;
using Softphone.Shared.Services.Interfaces;
using Softphone.Shared.Models;
using DataModels.ApiModels.SoftPhone;
using DataModels.Enums;
using Microsoft.Maui.Controls;

namespace Softphone.Desktop.ViewModels;

public partial class AccountsViewModel : ObservableObject
{
    private readonly ISipAccountService _sipAccountService;
    private readonly SipService _sipService;
    private readonly IApiClient _apiClient;
    private readonly ILogger<AccountsViewModel>? _logger;

    /// <summary>
    /// Set true for the length of LoadAccountsAsync and reset in its finally block, so a failed
    /// load still clears it.
    /// </summary>
    [ObservableProperty]
    private bool _isRefreshing;

    /// <summary>
    /// Mirrors whether Accounts has entries. The add and update handlers only ever set it true, so
    /// it becomes false only when a load returns an empty list.
    /// </summary>
    [ObservableProperty]
    private bool _hasAccounts;

    /// <summary>
    /// Replaced entirely on every load; the event handlers insert or swap single entries matched by
    /// Id.
    /// </summary>
    public ObservableCollection<SipAccount> Accounts { get; } = new();

    /// <summary>
    /// Each command invokes its callback with the null-conditional operator, so a callback the host
    /// leaves unset makes that command do nothing.
    /// </summary>
    public Action? OnNavigateToAddAccount { get; set; }
    public Action<SipAccount>? OnNavigateToEditAccount { get; set; }
    /// <summary>
    /// The Guid is the voicemail box id found by VoicemailSettings, or Guid.Empty when no box is
    /// found.
    /// </summary>
    public Action<SipAccount, Guid>? OnNavigateToVoicemailSettings { get; set; }
    public Action<SipAccount>? OnNavigateToCrmIntegration { get; set; }

    public AccountsViewModel(
        ISipAccountService sipAccountService,
        SipService sipService,
        IApiClient apiClient,
        ILogger<AccountsViewModel>? logger = null)
    {
        _sipAccountService = sipAccountService ?? throw new ArgumentNullException(nameof(sipAccountService));
        _sipService = sipService ?? throw new ArgumentNullException(nameof(sipService));
        _apiClient = apiClient ?? throw new ArgumentNullException(nameof(apiClient));
        _logger = logger;

        // Removed again in Cleanup; until then the services hold references to this view model
        // through the handlers.
        _sipService.RegistrationStateChangedEvent += OnRegistrationStateChanged;

        // Subscribe to account service events so that the list stays fresh even when
        // accounts are added/updated from outside.
        _sipAccountService.AccountAdded += OnAccountAdded;
        _sipAccountService.AccountUpdated += OnAccountUpdated;
    }

    private void OnRegistrationStateChanged(object? sender, SipRegistrationStateChangedEventArgs e)
    {
        _logger?.LogDebug("Registration state changed for {AccountName}: {Status}", e.AccountName, e.Status);
        
        // The change is queued onto the main thread before Accounts or an account's bound
        // properties are touched.
        MainThread.BeginInvokeOnMainThread(() =>
        {
            // Events for accounts not in the list are ignored, and the status is written onto the
            // existing instance rather than replacing it.
            var account = Accounts.FirstOrDefault(a => a.Id == e.AccountId);
            if (account != null)
            {
                account.RegistrationStatus = e.Status;
                account.RegistrationError = e.ErrorMessage;
                if (e.Status == SipRegistrationStatus.Registered)
                {
                    // LastRegistered is stamped in UTC at the moment the queued callback runs, not
                    // when the event was raised.
                    account.LastRegistered = DateTime.UtcNow;
                }
            }
        });
    }

    private void OnAccountAdded(object? sender, SipAccountEventArgs e)
    {
        MainThread.BeginInvokeOnMainThread(() =>
        {
            // Prevents a second entry with the same Id, for example when a load already added the
            // account before this queued callback ran.
            if (Accounts.Any(a => a.Id == e.Account.Id))
            {
                return;
            }

            Accounts.Add(e.Account);
            HasAccounts = true;
            _logger?.LogInformation("[AccountsVM] Account added live: {AccountName}", e.Account.AccountName);
        });
    }

    private void OnAccountUpdated(object? sender, SipAccountEventArgs e)
    {
        MainThread.BeginInvokeOnMainThread(() =>
        {
            // Linear search for the position, because replacement goes through the indexer. With
            // ids [A, B, C] and an update for B, index becomes 1 and Accounts[1] is swapped.
            var index = -1;
            for (var i = 0; i < Accounts.Count; i++)
            {
                if (Accounts[i].Id == e.Account.Id)
                {
                    index = i;
                    break;
                }
            }
            // An update for an account not yet listed is treated as an add. If the very same
            // instance is already listed, nothing is swapped, since that instance already carries
            // the data.
            if (index < 0)
            {
                // Account wasn't in the UI list yet — add it.
                Accounts.Add(e.Account);
                HasAccounts = true;
                _logger?.LogInformation("[AccountsVM] Account updated (not previously seen, adding): {AccountName}", e.Account.AccountName);
            }
            else if (!ReferenceEquals(Accounts[index], e.Account))
            {
                // Replace existing entry so the bound instance reflects the latest data.
                Accounts[index] = e.Account;
                _logger?.LogDebug("[AccountsVM] Account instance replaced: {AccountName}", e.Account.AccountName);
            }
        });
    }

    /// <summary>
    /// Removing a handler that is not attached has no effect on a C# event, so calling this twice
    /// does no harm.
    /// </summary>
    public void Cleanup()
    {
        _sipService.RegistrationStateChangedEvent -= OnRegistrationStateChanged;
        _sipAccountService.AccountAdded -= OnAccountAdded;
        _sipAccountService.AccountUpdated -= OnAccountUpdated;
    }

    public async Task LoadAccountsAsync()
    {
        try
        {
            IsRefreshing = true;
            // Clear runs only after this await returns, so if fetching throws, the existing list
            // stays as it was.
            var accounts = await _sipAccountService.GetAccountsAsync();
            
            Accounts.Clear();
            foreach (var account in accounts)
            {
                Accounts.Add(account);
            }

            // An empty result sets HasAccounts to false, which no other path here does.
            HasAccounts = Accounts.Any();
        }
        catch (Exception ex)
        {
            _logger?.LogError(ex, "Error loading accounts");
        }
        finally
        {
            IsRefreshing = false;
        }
    }

    [RelayCommand]
    private async Task Refresh()
    {
        await LoadAccountsAsync();
    }

    [RelayCommand]
    private void AddSipAccount()
    {
        OnNavigateToAddAccount?.Invoke();
    }

    [RelayCommand]
    private void EditAccount(SipAccount account)
    {
        OnNavigateToEditAccount?.Invoke(account);
    }

    [RelayCommand]
    private async Task DeleteAccount(SipAccount account)
    {
        try
        {
            // The confirmation is shown on the first window's page. With no window or page, the
            // delete is abandoned without a message.
            if (Application.Current?.Windows.FirstOrDefault()?.Page is not { } page)
            {
                return;
            }
            var confirm = await page.DisplayAlert(
                "Delete Account",
                $"Are you sure you want to delete '{account.AccountName}'?",
                "Delete",
                "Cancel");

            if (confirm)
            {
                try
                {
                    // Unregistration is tried on both services first. A failure there is only
                    // logged, so the account is still deleted.
                    await _sipService.UnregisterAccountAsync(account.Id);
                    await _sipAccountService.UnregisterAccountAsync(account.Id);
                }
                catch (Exception ex)
                {
                    _logger?.LogWarning(ex, "Failed to unregister account {AccountId} before deletion", account.Id);
                }

                await _sipAccountService.DeleteAccountAsync(account.Id);
                // Reloads from the store instead of removing the item locally, so the list matches
                // what the service now holds.
                await LoadAccountsAsync();
            }
        }
        catch (Exception ex)
        {
            _logger?.LogError(ex, "Error deleting account");
        }
    }

    [RelayCommand]
    private async Task SetDefaultAccount(SipAccount account)
    {
        try
        {
            // The default flag is changed in the service, and the reload picks up the new flags
            // for every account.
            await _sipAccountService.SetDefaultAccountAsync(account.Id);
            await LoadAccountsAsync();
        }
        catch (Exception ex)
        {
            _logger?.LogError(ex, "Error setting default account");
        }
    }

    [RelayCommand]
    private async Task ToggleEnabled(SipAccount account)
    {
        try
        {
            // Worked case: with IsEnabled true, newEnabledState is false. The account is
            // unregistered, then stored as disabled, and is not registered again.
            var newEnabledState = !account.IsEnabled;
            
            // Unregister account BEFORE disabling it (to send unregister request)
            if (!newEnabledState)
            {
                try
                {
                    await _sipService.UnregisterAccountAsync(account.Id);
                    await _sipAccountService.UnregisterAccountAsync(account.Id);
                }
                catch (Exception ex)
                {
                    _logger?.LogWarning(ex, "Failed to unregister account {AccountId} while disabling it", account.Id);
                }
            }
            
            // Now update the account enabled state
            var updateRequest = new UpdateSipAccountRequest
            {
                IsEnabled = newEnabledState
            };
            // The request carries only IsEnabled.
            await _sipAccountService.UpdateAccountAsync(account.Id, updateRequest);
            
            // If account is now enabled, register it
            if (newEnabledState)
            {
                // Re-reads the account after the update so registration uses the stored copy. If
                // it comes back null, no registration is attempted.
                var updatedAccount = await _sipAccountService.GetAccountAsync(account.Id);
                if (updatedAccount != null)
                {
                    await _sipService.RegisterAccountAsync(updatedAccount);
                }
            }
            
            // The reload runs for both directions of the toggle, refreshing IsEnabled in the bound
            // list.
            await LoadAccountsAsync();
        }
        catch (Exception ex)
        {
            _logger?.LogError(ex, "Error toggling account");
        }
    }

    [RelayCommand]
    private async Task VoicemailSettings(SipAccount account)
    {
        try
        {
            _logger?.LogInformation("Navigating to voicemail settings for account {AccountName}", account.AccountName);
            
            // Only the first box is used. A null result or an empty list passes Guid.Empty to the
            // callback.
            var boxes = await _apiClient.GetVoicemailBoxesAsync(account.Id);
            var voicemail = boxes?.FirstOrDefault();

            OnNavigateToVoicemailSettings?.Invoke(account, voicemail?.VoicemailId ?? Guid.Empty);
        }
        catch (Exception ex)
        {
            _logger?.LogError(ex, "Error navigating to voicemail settings for {AccountName}", account.AccountName);

            var identity = $"{account.Username}@{account.Domain}";
            // An AuthenticationException gets the not-authenticated wording and any other
            // exception the generic one. Both name the account as username@domain.
            var alertMessage = ex is System.Security.Authentication.AuthenticationException
                ? $"Account {identity} is not authenticated. Please ensure the extension is registered and credentials are stored."
                : $"Failed to open voicemail settings for {identity}.";

            if (Application.Current?.Windows.FirstOrDefault()?.Page is { } page)
            {
                // The alert is skipped when there is no window or page, leaving only the log
                // entry.
                await page.DisplayAlert("Error", alertMessage, "OK");
            }
        }
    }

    [RelayCommand]
    private void ManageCrmIntegration(SipAccount account)
    {
        OnNavigateToCrmIntegration?.Invoke(account);
    }

    public string GetStatusText(SipRegistrationStatus status)
    {
        // Values outside the four named statuses show "Unknown".
        return status switch
        {
            SipRegistrationStatus.Registered => "Registered",
            SipRegistrationStatus.Registering => "Registering...",
            SipRegistrationStatus.Failed => "Registration Failed",
            SipRegistrationStatus.Unregistered => "Not Registered",
            _ => "Unknown"
        };
    }

    /// <summary>
    /// Unregistered and unknown values share the same grey.
    /// </summary>
    public Color GetStatusColor(SipRegistrationStatus status)
    {
        // A new Color is parsed from its hex string on every call.
        return status switch
        {
            SipRegistrationStatus.Registered => Color.FromArgb("#10B981"),
            SipRegistrationStatus.Registering => Color.FromArgb("#F59E0B"),
            SipRegistrationStatus.Failed => Color.FromArgb("#EF4444"),
            SipRegistrationStatus.Unregistered => Color.FromArgb("#6B7280"),
            _ => Color.FromArgb("#6B7280")
        };
    }

    public void Dispose()
    {
        // Only detaches the event handlers; the Accounts list and the callbacks are left as they
        // are.
        Cleanup();
    }
}
