using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using DataModels.ApiModels.SoftPhone;
using Microsoft.Extensions.Logging;
using Softphone.Shared.Services;
using Softphone.Shared.Services.Interfaces;

namespace Softphone.Desktop.ViewModels;

/// <summary>
/// The Add Account form: a SIP account by username, password and server, saved and registered.
/// </summary>
public partial class AddAccountViewModel : ObservableObject
{
    /// <summary>Used when the port field is left empty, as the form's hint says.</summary>
    private const int DefaultPort = 5060;

    private readonly ISipAccountService _sipAccountService;
    private readonly SipService _sipService;
    private readonly ILogger<AddAccountViewModel>? _logger;

    [ObservableProperty]
    private string _displayName = string.Empty;

    [ObservableProperty]
    private string _username = string.Empty;

    [ObservableProperty]
    private string _outboundDisplayName = string.Empty;

    [ObservableProperty]
    private string _password = string.Empty;

    [ObservableProperty]
    private string _server = string.Empty;

    [ObservableProperty]
    private string _port = string.Empty;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasError))]
    private string? _errorMessage;

    /// <summary>Set by the page's host; closes the form after a save or cancel.</summary>
    public Action? OnDismiss { get; set; }

    public bool HasError => !string.IsNullOrEmpty(ErrorMessage);

    public AddAccountViewModel(
        ISipAccountService sipAccountService,
        SipService sipService,
        ILogger<AddAccountViewModel>? logger = null)
    {
        _sipAccountService = sipAccountService;
        _sipService = sipService;
        _logger = logger;
    }

    /// <summary>
    /// Refuses the form while a required field (username, password, server) is empty or the port
    /// is not a number from 1 to 65535; otherwise creates the account, registers it and closes.
    /// </summary>
    [RelayCommand]
    private async Task Save()
    {
        if (string.IsNullOrWhiteSpace(Username) || string.IsNullOrWhiteSpace(Password) || string.IsNullOrWhiteSpace(Server))
        {
            ErrorMessage = "Username, password and server address are required.";
            return;
        }
        if (!TryParsePort(Port, out var port))
        {
            ErrorMessage = "The port must be a number from 1 to 65535.";
            return;
        }

        ErrorMessage = null;
        try
        {
            var account = await _sipAccountService.CreateAccountAsync(new CreateSipAccountRequest
            {
                // Without a display name the account is named after its username.
                AccountName = string.IsNullOrWhiteSpace(DisplayName) ? Username.Trim() : DisplayName.Trim(),
                OutboundDisplayName = string.IsNullOrWhiteSpace(OutboundDisplayName) ? null : OutboundDisplayName.Trim(),
                Username = Username.Trim(),
                Password = Password,
                Domain = Server.Trim(),
                ProxyPort = port,
                UseSecureTransport = true
            });

            if (account.IsEnabled && !await _sipService.RegisterAccountAsync(account))
                _logger?.LogWarning("New account {AccountName} saved but not registered yet", account.AccountName);

            OnDismiss?.Invoke();
        }
        catch (Exception ex)
        {
            _logger?.LogError(ex, "Could not add the account");
            ErrorMessage = $"Could not add the account: {ex.Message}";
        }
    }

    [RelayCommand]
    private void Cancel()
    {
        OnDismiss?.Invoke();
    }

    internal static bool TryParsePort(string? text, out int port)
    {
        if (string.IsNullOrWhiteSpace(text))
        {
            port = DefaultPort;
            return true;
        }
        return int.TryParse(text.Trim(), out port) && port is >= 1 and <= 65535;
    }
}
