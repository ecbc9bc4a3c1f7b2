using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using DataModels.ApiModels.SoftPhone;
using Microsoft.Extensions.Logging;
using Softphone.Shared.Models;
using Softphone.Shared.Services;
using Softphone.Shared.Services.Interfaces;

namespace Softphone.Desktop.ViewModels;

/// <summary>
/// The Edit Account form for one SIP account: its names, an optional new password and whether it
/// is the default; the codec and DTMF settings open on their own page.
/// </summary>
public partial class EditAccountViewModel : ObservableObject
{
    private readonly ISipAccountService _sipAccountService;
    private readonly SipService _sipService;
    private readonly ILogger<EditAccountViewModel>? _logger;
    private SipAccount? _account;

    [ObservableProperty]
    private string _displayName = string.Empty;

    [ObservableProperty]
    private string _outboundDisplayName = string.Empty;

    [ObservableProperty]
    private string _username = string.Empty;

    [ObservableProperty]
    private string _server = string.Empty;

    [ObservableProperty]
    private string _port = string.Empty;

    [ObservableProperty]
    private bool _changePassword;

    [ObservableProperty]
    private string _newPassword = string.Empty;

    [ObservableProperty]
    private bool _isDefault;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasError))]
    private string? _errorMessage;

    /// <summary>Set by the page's host; closes the form after a save or cancel.</summary>
    public Action? OnDismiss { get; set; }

    /// <summary>Set by the page's host; opens the advanced (codec, DTMF) settings of the account.</summary>
    public Action<SipAccount>? OnNavigateToAdvancedSettings { get; set; }

    public bool HasError => !string.IsNullOrEmpty(ErrorMessage);

    public EditAccountViewModel(
        ISipAccountService sipAccountService,
        SipService sipService,
        ILogger<EditAccountViewModel>? logger = null)
    {
        _sipAccountService = sipAccountService;
        _sipService = sipService;
        _logger = logger;
    }

    /// <summary>Fills the form from the account.</summary>
    public void LoadAccount(SipAccount account)
    {
        _account = account;
        DisplayName = account.AccountName;
        OutboundDisplayName = account.OutboundDisplayName ?? string.Empty;
        Username = account.Username;
        Server = account.Domain;
        Port = account.Port.ToString();
        IsDefault = account.IsDefault;
        ChangePassword = false;
        NewPassword = string.Empty;
        ErrorMessage = null;
    }

    /// <summary>
    /// Refuses the form while the username or server is empty, the port is not a number from 1 to
    /// 65535, or a password change has no new password; otherwise saves, registers the account
    /// again when its password changed, and closes.
    /// </summary>
    [RelayCommand]
    private async Task Save()
    {
        if (_account == null) return;
        if (string.IsNullOrWhiteSpace(Username) || string.IsNullOrWhiteSpace(Server))
        {
            ErrorMessage = "Username and server address are required.";
            return;
        }
        if (!AddAccountViewModel.TryParsePort(Port, out _))
        {
            ErrorMessage = "The port must be a number from 1 to 65535.";
            return;
        }
        if (ChangePassword && string.IsNullOrEmpty(NewPassword))
        {
            ErrorMessage = "Enter the new password.";
            return;
        }

        ErrorMessage = null;
        try
        {
            var updated = await _sipAccountService.UpdateAccountAsync(_account.Id, new UpdateSipAccountRequest
            {
                AccountName = string.IsNullOrWhiteSpace(DisplayName) ? Username.Trim() : DisplayName.Trim(),
                OutboundDisplayName = OutboundDisplayName.Trim(),
                Password = ChangePassword ? NewPassword : null
            });

            if (IsDefault && !_account.IsDefault)
                await _sipAccountService.SetDefaultAccountAsync(_account.Id);

            if (ChangePassword && updated.IsEnabled)
                await _sipService.ForceReRegisterAccountAsync(updated.Id);

            OnDismiss?.Invoke();
        }
        catch (Exception ex)
        {
            _logger?.LogError(ex, "Could not save the account");
            ErrorMessage = $"Could not save the account: {ex.Message}";
        }
    }

    [RelayCommand]
    private void Cancel()
    {
        OnDismiss?.Invoke();
    }

    [RelayCommand]
    private void OpenAdvancedSettings()
    {
        if (_account != null)
            OnNavigateToAdvancedSettings?.Invoke(_account);
    }
}
