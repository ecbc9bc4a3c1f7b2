using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using DataModels.ApiModels.SoftPhone;
using Microsoft.Extensions.Logging;
using Softphone.Shared.Models;
using Softphone.Shared.Models.Crm;
using Softphone.Shared.Services;
using Softphone.Shared.Services.Interfaces;

namespace Softphone.Shared.ViewModels;

/// <summary>
/// One connected (or connecting) call: caller, duration, mute, hold, transfer, hang-up, the CRM
/// contact and the audio devices. The desktop builds one per call for its call bar and call page;
/// the mobile call page gets one from the container and is handed the call afterwards.
/// </summary>
public partial class ActiveCallViewModel : BaseViewModel, IDisposable
{
    private readonly SipService _sipService;
    private readonly CallLifecycleService _callLifecycleService;
    private readonly IAudioService? _audioService;
    private readonly ICrmService? _crmService;
    private readonly IBrowserService? _browserService;
    private CallViewModel? _callViewModel;
    private Timer? _durationTimer;
    private DateTime? _connectedAt;
    private bool _subscribed;

    [ObservableProperty]
    private string _duration = "00:00";

    [ObservableProperty]
    private bool _isMuted;

    [ObservableProperty]
    private bool _isOnHold;

    [ObservableProperty]
    private bool _isTransferring;

    [ObservableProperty]
    private CrmContact? _crmContact;

    [ObservableProperty]
    private bool _isLoadingContact;

    [ObservableProperty]
    private AudioDevice? _selectedInputDevice;

    [ObservableProperty]
    private AudioDevice? _selectedOutputDevice;

    public ObservableCollection<AudioDevice> AvailableInputDevices { get; } = new();
    public ObservableCollection<AudioDevice> AvailableOutputDevices { get; } = new();

    /// <summary>Raised once when this call ends or fails.</summary>
    public event EventHandler? CallEnded;

    /// <summary>Raised when the user asks to transfer; carries the call's account.</summary>
    public event EventHandler<Guid?>? ShowTransferPickerRequested;

    public ActiveCallViewModel(
        CallViewModel? callViewModel,
        SipService sipService,
        CallLifecycleService callLifecycleService,
        IAudioService? audioService = null,
        IStorageService? storageService = null,
        ILogger<ActiveCallViewModel>? logger = null,
        ICrmService? crmService = null,
        IBrowserService? browserService = null)
        : base(logger)
    {
        _sipService = sipService;
        _callLifecycleService = callLifecycleService;
        _audioService = audioService;
        _crmService = crmService;
        _browserService = browserService;
        Title = "Call";

        LoadAudioDevices();
        Resume();
        CallViewModel = callViewModel;
    }

    /// <summary>
    /// For the container: the call is set afterwards through <see cref="CallViewModel"/>.
    /// </summary>
    public ActiveCallViewModel(
        SipService sipService,
        CallLifecycleService callLifecycleService,
        IAudioService? audioService = null,
        IStorageService? storageService = null,
        ILogger<ActiveCallViewModel>? logger = null,
        ICrmService? crmService = null,
        IBrowserService? browserService = null)
        : this(null, sipService, callLifecycleService, audioService, storageService, logger, crmService, browserService)
    {
    }

    public CallViewModel? CallViewModel
    {
        get => _callViewModel;
        set
        {
            if (ReferenceEquals(_callViewModel, value)) return;
            if (_callViewModel != null)
                _callViewModel.PropertyChanged -= OnCallPropertyChanged;
            _callViewModel = value;
            if (_callViewModel != null)
                _callViewModel.PropertyChanged += OnCallPropertyChanged;
            _connectedAt = null;
            Duration = "00:00";
            OnPropertyChanged();
            RaiseCallProperties();
            UpdateDurationTimer();
            _ = LoadCrmContactAsync();
        }
    }

    public string CallId => _callViewModel?.CallId ?? string.Empty;
    public string DisplayName => _callViewModel?.DisplayName ?? string.Empty;
    public string Number => _callViewModel?.Number ?? string.Empty;
    public string AccountName => _callViewModel?.AccountName ?? string.Empty;
    public string CallState => _callViewModel?.CallState.ToString() ?? string.Empty;

    /// <summary>True while the call is up, held or not.</summary>
    public bool IsConnected => _callViewModel?.CallState is DataModels.ApiModels.SoftPhone.CallState.Connected
        or DataModels.ApiModels.SoftPhone.CallState.OnHold;

    /// <summary>The account the call runs on, for the transfer picker and the CRM lookup.</summary>
    public Guid? CallAccountId => string.IsNullOrEmpty(CallId) ? null : _callLifecycleService.GetCallAccountId(CallId);

    /// <summary>An announced transfer is under way: the first caller is held while this call consults.</summary>
    public bool IsAttendedTransferActive => _callLifecycleService.IsAttendedTransferActive;

    public string? HeldPartyName => _callLifecycleService.AttendedTransferOriginalCallDisplayName;

    public bool ShowDevicePickers => _audioService?.SupportsDeviceSelection ?? false;

    private void OnCallPropertyChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
        // Mute and hold changed elsewhere (menu, control server) are set on the call by the
        // lifecycle service.
        if (e.PropertyName == nameof(CallViewModel.IsMuted)) IsMuted = _callViewModel!.IsMuted;
        if (e.PropertyName == nameof(CallViewModel.IsOnHold)) IsOnHold = _callViewModel!.IsOnHold;
        RaiseCallProperties();
        // The consultation call of an announced transfer is shown before the lifecycle service
        // records the transfer, so the transfer state is read again as the call progresses.
        RaiseTransferProperties();
        UpdateDurationTimer();
    }

    private void RaiseCallProperties()
    {
        OnPropertyChanged(nameof(CallId));
        OnPropertyChanged(nameof(DisplayName));
        OnPropertyChanged(nameof(Number));
        OnPropertyChanged(nameof(AccountName));
        OnPropertyChanged(nameof(CallState));
        OnPropertyChanged(nameof(IsConnected));
    }

    /// <summary>
    /// Counts from the moment the call is first seen connected; the count stops when the timer is
    /// stopped by cleanup and resumes from the same start.
    /// </summary>
    private void UpdateDurationTimer()
    {
        if (!IsConnected || !_subscribed)
            return;
        _connectedAt ??= DateTime.UtcNow;
        _durationTimer ??= new Timer(_ => UpdateDuration(), null, TimeSpan.Zero, TimeSpan.FromSeconds(1));
    }

    private void UpdateDuration()
    {
        if (_connectedAt is not { } start) return;
        var elapsed = DateTime.UtcNow - start;
        Duration = elapsed.TotalHours >= 1
            ? elapsed.ToString(@"h\:mm\:ss")
            : elapsed.ToString(@"mm\:ss");
    }

    private void OnSipCallEnded(object? sender, SipServiceCallEventArgs e)
    {
        if (e.CallId != CallId || string.IsNullOrEmpty(CallId)) return;
        _logger?.LogInformation("[ActiveCallVM] Call {CallId} ended", e.CallId);
        StopDurationTimer();
        CallEnded?.Invoke(this, EventArgs.Empty);
    }

    private async Task LoadCrmContactAsync()
    {
        var number = Number;
        var accountId = CallAccountId;
        if (_crmService == null || string.IsNullOrWhiteSpace(number) || accountId is not { } extensionId)
            return;
        try
        {
            IsLoadingContact = true;
            var contacts = await _crmService.SearchContactsByPhoneAsync(extensionId, number);
            CrmContact = contacts.FirstOrDefault();
        }
        catch (Exception ex)
        {
            _logger?.LogWarning(ex, "[ActiveCallVM] CRM lookup failed for {Number}", number);
        }
        finally
        {
            IsLoadingContact = false;
        }
    }

    private void LoadAudioDevices()
    {
        if (_audioService == null || !_audioService.SupportsDeviceSelection) return;
        var devices = _audioService.GetAvailableDevices();
        AvailableInputDevices.Clear();
        AvailableOutputDevices.Clear();
        // Device ids carry their direction as an "in_" or "out_" prefix.
        foreach (var device in devices.Where(d => d.Id.StartsWith("in_")))
            AvailableInputDevices.Add(device);
        foreach (var device in devices.Where(d => d.Id.StartsWith("out_")))
            AvailableOutputDevices.Add(device);
    }

    partial void OnSelectedInputDeviceChanged(AudioDevice? value)
    {
        if (value != null && _audioService != null)
            _ = _audioService.SetInputDeviceAsync(value.Id);
    }

    partial void OnSelectedOutputDeviceChanged(AudioDevice? value)
    {
        if (value != null && _audioService != null)
            _ = _audioService.SetOutputDeviceAsync(value.Id);
    }

    [RelayCommand]
    private async Task ToggleMute()
    {
        if (string.IsNullOrEmpty(CallId)) return;
        // Set, not flipped: the lifecycle service has already put the new state on the call,
        // which this view model follows.
        var muted = !IsMuted;
        if (await _callLifecycleService.ToggleMuteAsync(CallId, !muted))
            IsMuted = muted;
    }

    [RelayCommand]
    private async Task ToggleHold()
    {
        if (string.IsNullOrEmpty(CallId)) return;
        var onHold = !IsOnHold;
        if (await _callLifecycleService.ToggleHoldAsync(CallId, !onHold))
            IsOnHold = onHold;
    }

    [RelayCommand]
    private async Task EndCall()
    {
        if (string.IsNullOrEmpty(CallId)) return;
        await _callLifecycleService.EndCallAsync(CallId);
    }

    [RelayCommand]
    private void OpenTransferPicker()
    {
        ShowTransferPickerRequested?.Invoke(this, CallAccountId);
    }

    /// <summary>Transfers the call straight to the target. True when the transfer was accepted.</summary>
    public async Task<bool> BlindTransferAsync(string target)
    {
        if (string.IsNullOrEmpty(CallId)) return false;
        IsTransferring = true;
        try
        {
            return await _callLifecycleService.TransferCallAsync(CallId, target);
        }
        finally
        {
            IsTransferring = false;
        }
    }

    /// <summary>
    /// Holds this call and calls the target to announce it. True when the consultation call was
    /// placed.
    /// </summary>
    public async Task<bool> StartAttendedTransferAsync(string target)
    {
        if (string.IsNullOrEmpty(CallId)) return false;
        var started = await _callLifecycleService.StartAttendedTransferAsync(CallId, target, CallAccountId, Number, DisplayName);
        if (started)
            IsOnHold = true;
        RaiseTransferProperties();
        return started;
    }

    [RelayCommand]
    private async Task CompleteTransfer()
    {
        await _callLifecycleService.CompleteAttendedTransferAsync();
        RaiseTransferProperties();
    }

    [RelayCommand]
    private async Task CancelTransfer()
    {
        await _callLifecycleService.CancelAttendedTransferAsync();
        RaiseTransferProperties();
    }

    private void RaiseTransferProperties()
    {
        OnPropertyChanged(nameof(IsAttendedTransferActive));
        OnPropertyChanged(nameof(HeldPartyName));
    }

    /// <summary>Opens the contact (the call's own when none is given) in the CRM.</summary>
    [RelayCommand]
    private async Task OpenCrmContact(CrmContact? contact)
    {
        var url = (contact ?? CrmContact)?.CrmUrl;
        if (string.IsNullOrWhiteSpace(url) || _browserService == null) return;
        await _browserService.OpenAsync(url, Softphone.Shared.Services.Interfaces.BrowserLaunchMode.SystemPreferred);
    }

    /// <summary>Listens to the call again and restarts the duration, after <see cref="Cleanup"/>.</summary>
    public void Resume()
    {
        if (!_subscribed)
        {
            _sipService.CallEnded += OnSipCallEnded;
            _sipService.CallFailed += OnSipCallEnded;
            _subscribed = true;
        }
        UpdateDurationTimer();
    }

    private void StopDurationTimer()
    {
        _durationTimer?.Dispose();
        _durationTimer = null;
    }

    public override void Cleanup()
    {
        if (_subscribed)
        {
            _sipService.CallEnded -= OnSipCallEnded;
            _sipService.CallFailed -= OnSipCallEnded;
            _subscribed = false;
        }
        StopDurationTimer();
        base.Cleanup();
    }

    public void Dispose()
    {
        Cleanup();
        if (_callViewModel != null)
            _callViewModel.PropertyChanged -= OnCallPropertyChanged;
    }
}
