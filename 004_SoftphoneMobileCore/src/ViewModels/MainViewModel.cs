using System.Globalization;
using Microsoft.Extensions.Logging;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Graphics;
using Softphone.Shared.Converters;
using Softphone.Shared.Models;
using Softphone.Shared.Services;
using Softphone.Shared.Services.Interfaces;

namespace Softphone.Mobile.Core.ViewModels;

/// <summary>
/// View model of the branded shell's flyout header: the current SIP account's name and extension,
/// its registration status, and how many calls are in progress. It refreshes on the main thread
/// whenever SipService reports a registration change or a call starting or ending.
/// </summary>
public class MainViewModel : BaseViewModel
{
    // The same text and colour the account screens show for a registration status.
    private static readonly RegistrationStatusToStringConverter StatusToText = new();
    private static readonly RegistrationStatusToColorConverter StatusToColor = new();

    private readonly SipService _sipService;
    private readonly ISipAccountService _sipAccountService;
    private SipAccount? _account;

    public MainViewModel(ILogger<MainViewModel> logger, SipService sipService, ISipAccountService sipAccountService) : base(logger)
    {
        _sipService = sipService;
        _sipAccountService = sipAccountService;
        _sipService.RegistrationStateChangedEvent += OnSipChanged;
        _sipService.IncomingCall += OnSipChanged;
        _sipService.CallStarted += OnSipChanged;
        _sipService.CallEnded += OnSipChanged;
        _sipService.CallFailed += OnSipChanged;
        // Built on the main thread with the shell, so the first read needs no dispatch.
        _ = ExecuteAsync(RefreshAsync, "Refresh shell header");
    }

    public string ExtensionDisplayName => _account?.AccountName ?? string.Empty;

    public string ExtensionNumber => _account?.Username ?? string.Empty;

    public string SipStatusText => (string)StatusToText.Convert(_account?.RegistrationStatus, typeof(string), null, CultureInfo.CurrentUICulture)!;

    public Color SipStatusColor => (Color)StatusToColor.Convert(_account?.RegistrationStatus, typeof(Color), null, CultureInfo.CurrentUICulture)!;

    public int ActiveCallCount => _sipService.ActiveCalls.Count;

    public bool HasActiveCalls => ActiveCallCount > 0;

    // SipService raises its events on the SIP engine's threads.
    private void OnSipChanged(object? sender, EventArgs e) =>
        MainThread.BeginInvokeOnMainThread(async () => await ExecuteAsync(RefreshAsync, "Refresh shell header"));

    private async Task RefreshAsync()
    {
        // A registered account comes first; with none registered the stored default shows its own status.
        _account = _sipService.CurrentAccount ?? await _sipAccountService.GetDefaultAccountAsync();
        foreach (var name in new[] { nameof(ExtensionDisplayName), nameof(ExtensionNumber), nameof(SipStatusText),
                     nameof(SipStatusColor), nameof(ActiveCallCount), nameof(HasActiveCalls) })
        {
            OnPropertyChanged(name);
        }
    }
}
