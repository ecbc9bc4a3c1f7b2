/*
 * Keeps the desktop settings page in step with one stored AppSettings record and with the services
 * those settings drive. The constructor fills the device lists and the tel: link status first,
 * then starts LoadAsync without awaiting it. LoadAsync copies the stored values into the
 * observable properties while _isLoading is set, so the generated change hooks neither save nor
 * act during the copy. After the copy it applies the device choice, the click-to-dial listener and
 * log streaming once. From then on, each stored preference's hook saves the whole record, and the
 * hooks for settings that drive a service also call the matching Apply method. Storage and service
 * failures are logged and swallowed, so the page stays usable when a service is missing or fails.
 */
using System.Collections.ObjectModel;
using System.Windows.Input;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Extensions.Logging;
using Softphone.Desktop.Services.Interfaces;
using Softphone.Shared.Models;
using Softphone.Shared.Services;
using Softphone.Shared.Services.Interfaces;

namespace Softphone.Desktop.ViewModels;

/// <summary>
/// The desktop settings view: the portal account panel, audio devices, preferences, the tel: link
/// handler, the click-to-dial listener, remote log streaming and updates. Preferences are kept in
/// <see cref="AppSettings"/> and saved on every change.
/// </summary>
public partial class SettingsViewModel : ObservableObject
{
    /// <summary>
    /// The single storage key: the whole AppSettings record is read and written under it as one
    /// object.
    /// </summary>
    private const string SettingsKey = "app_settings";

    private readonly IStorageService _storageService;
    private readonly IAudioService? _audioService;
    private readonly UpdateService? _updateService;
    private readonly RemoteLogService? _remoteLogService;
    private readonly IProtocolRegistrationService? _protocolRegistrationService;
    private readonly IClickToDialService? _clickToDialService;
    private readonly ILogger<SettingsViewModel>? _logger;
    /// <summary>
    /// SaveAsync updates this instance in place and writes it back, so any value loaded into it
    /// that this view model does not set is written back unchanged.
    /// </summary>
    private AppSettings _settings = new();
    // Set while stored values are copied into the properties, so loading does not save them back
    // or act on them.
    private bool _isLoading;

    public SettingsViewModel(
        IStorageService storageService,
        IAudioService? audioService = null,
        UserAccountViewModel? account = null,
        UpdateService? updateService = null,
        RemoteLogService? remoteLogService = null,
        IProtocolRegistrationService? protocolRegistrationService = null,
        IClickToDialService? clickToDialService = null,
        ILogger<SettingsViewModel>? logger = null)
    {
        _storageService = storageService;
        _audioService = audioService;
        Account = account;
        _updateService = updateService;
        _remoteLogService = remoteLogService;
        _protocolRegistrationService = protocolRegistrationService;
        _clickToDialService = clickToDialService;
        _logger = logger;

        RegisterTelProtocolCommand = new RelayCommand(RegisterTelProtocol);
        UnregisterTelProtocolCommand = new RelayCommand(UnregisterTelProtocol);
        CheckProtocolStatusCommand = new RelayCommand(CheckProtocolStatus);
        // The update check is awaited by its command; CheckForUpdates also refuses to start a
        // second check while one is running.
        CheckForUpdatesCommand = new AsyncRelayCommand(CheckForUpdates);
        ApplyUpdateCommand = new RelayCommand(ApplyUpdate);

        AppVersion = $"Version {typeof(SettingsViewModel).Assembly.GetName().Version}";
        // Must run before LoadAsync, which looks up the stored device ids in these lists; a stored
        // id with no match leaves that selection null.
        LoadAudioDevices();
        RefreshProtocolStatus();
        // Not awaited, so the page can briefly show the field defaults below until the stored
        // values arrive.
        _ = LoadAsync();
    }

    // The settings page binds these with typed bindings, which need the plain command type.
    public ICommand RegisterTelProtocolCommand { get; }
    public ICommand UnregisterTelProtocolCommand { get; }
    public ICommand CheckProtocolStatusCommand { get; }
    public ICommand CheckForUpdatesCommand { get; }
    public ICommand ApplyUpdateCommand { get; }

    // ─── Account ────────────────────────────────────────────────────────────

    public UserAccountViewModel? Account { get; }

    /// <summary>
    /// The account panel appears only when an account view model was injected.
    /// </summary>
    public bool HasAccountPanel => Account != null;

    // ─── Audio devices ──────────────────────────────────────────────────────

    public bool ShowDevicePickers => _audioService?.SupportsDeviceSelection ?? false;

    /// <summary>
    /// Filled once, in the constructor; both lists stay empty when there is no audio service or it
    /// cannot choose devices.
    /// </summary>
    public ObservableCollection<AudioDevice> AvailableInputDevices { get; } = new();
    public ObservableCollection<AudioDevice> AvailableOutputDevices { get; } = new();

    [ObservableProperty]
    private bool _useDefaultAudioDevice = true;

    [ObservableProperty]
    private AudioDevice? _selectedInputDevice;

    [ObservableProperty]
    private AudioDevice? _selectedOutputDevice;

    // ─── Preferences ────────────────────────────────────────────────────────

    [ObservableProperty]
    private bool _desktopNotifications = true;

    [ObservableProperty]
    private bool _notificationSound = true;

    [ObservableProperty]
    private bool _showInSystemTray = true;

    [ObservableProperty]
    private bool _startAtLogin;

    [ObservableProperty]
    private bool _keepAppOnTop;

    [ObservableProperty]
    private bool _playRingtone = true;

    // ─── tel: links ─────────────────────────────────────────────────────────

    public bool ShowProtocolSettings => _protocolRegistrationService != null;

    [ObservableProperty]
    private bool _isTelProtocolHandler;

    [ObservableProperty]
    private bool _isCheckingStatus;

    [ObservableProperty]
    private string _protocolStatusText = string.Empty;

    // ─── Click-to-dial ──────────────────────────────────────────────────────

    public bool ShowClickToDialSettings => _clickToDialService != null;

    [ObservableProperty]
    private bool _enableClickToDialServer;

    /// <summary>
    /// This default holds only until LoadAsync copies the stored port in.
    /// </summary>
    [ObservableProperty]
    private int _clickToDialPort = 8787;

    [ObservableProperty]
    private string _serverStatusText = string.Empty;

    // ─── Log streaming ──────────────────────────────────────────────────────

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(ShowLogStreamingInfo))]
    private bool _isLogStreamingEnabled;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(ShowLogStreamingInfo))]
    private string? _logStreamingReferenceCode;

    /// <summary>The reference code to quote to support, once streaming has one.</summary>
    public bool ShowLogStreamingInfo => IsLogStreamingEnabled && !string.IsNullOrEmpty(LogStreamingReferenceCode);

    // ─── Updates ────────────────────────────────────────────────────────────

    [ObservableProperty]
    private bool _isUpdateAvailable;

    [ObservableProperty]
    private string _updateVersionText = string.Empty;

    [ObservableProperty]
    private bool _isCheckingForUpdates;

    [ObservableProperty]
    private string _updateCheckStatusText = string.Empty;

    [ObservableProperty]
    private string _appVersion = string.Empty;

    /// <summary>
    /// Reads the stored preferences into the properties and applies the ones that start
    /// something (device choice, click-to-dial listener, log streaming).
    /// </summary>
    public async Task LoadAsync()
    {
        try
        {
            // A missing record gives a fresh AppSettings with its own defaults; the flag is set
            // only after this await, before the first property is assigned.
            _settings = await _storageService.GetAsync<AppSettings>(SettingsKey) ?? new AppSettings();
            _isLoading = true;
            DesktopNotifications = _settings.DesktopNotifications;
            NotificationSound = _settings.NotificationSound;
            ShowInSystemTray = _settings.ShowInSystemTray;
            StartAtLogin = _settings.StartAtLogin;
            KeepAppOnTop = _settings.KeepAppOnTop;
            PlayRingtone = _settings.PlayRingtone;
            UseDefaultAudioDevice = _settings.UseDefaultAudioDevice;
            // A stored device that is no longer present, for example one unplugged since the last
            // run, matches nothing and gives null, which the next save stores.
            SelectedInputDevice = AvailableInputDevices.FirstOrDefault(d => d.Id == _settings.InputDeviceId);
            SelectedOutputDevice = AvailableOutputDevices.FirstOrDefault(d => d.Id == _settings.OutputDeviceId);
            ClickToDialPort = _settings.ClickToDialPort;
            EnableClickToDialServer = _settings.EnableClickToDialServer;
            IsLogStreamingEnabled = _settings.IsLogStreamingEnabled;
        }
        catch (Exception ex)
        {
            _logger?.LogWarning(ex, "Could not load the desktop settings");
        }
        finally
        {
            // Cleared in finally so a failed load does not leave saving and the change hooks
            // switched off for good.
            _isLoading = false;
        }

        // Runs after the flag is cleared and outside the try; while the default device is in use,
        // no device is set.
        if (!UseDefaultAudioDevice)
        {
            await ApplyDeviceAsync(SelectedInputDevice, input: true);
            await ApplyDeviceAsync(SelectedOutputDevice, input: false);
        }
        // Always runs, even with the listener off, so ServerStatusText gets filled in, for example
        // with "Stopped".
        await ApplyClickToDialServerAsync();
        // At start, streaming is only started; when it is off, no stop call is made.
        if (IsLogStreamingEnabled)
            await ApplyLogStreamingAsync();
    }

    private async Task SaveAsync()
    {
        // This guard also covers the hooks above that call SaveAsync without checking the flag
        // themselves.
        if (_isLoading) return;
        try
        {
            _settings.DesktopNotifications = DesktopNotifications;
            _settings.NotificationSound = NotificationSound;
            _settings.ShowInSystemTray = ShowInSystemTray;
            _settings.StartAtLogin = StartAtLogin;
            _settings.KeepAppOnTop = KeepAppOnTop;
            _settings.PlayRingtone = PlayRingtone;
            _settings.UseDefaultAudioDevice = UseDefaultAudioDevice;
            // Null when no device is picked.
            _settings.InputDeviceId = SelectedInputDevice?.Id;
            _settings.OutputDeviceId = SelectedOutputDevice?.Id;
            _settings.EnableClickToDialServer = EnableClickToDialServer;
            _settings.ClickToDialPort = ClickToDialPort;
            _settings.IsLogStreamingEnabled = IsLogStreamingEnabled;
            // The hooks start saves without awaiting them, so two quick changes can start two
            // writes; each one writes the full current record.
            await _storageService.SetAsync(SettingsKey, _settings);
        }
        catch (Exception ex)
        {
            _logger?.LogWarning(ex, "Could not save the desktop settings");
        }
    }

    partial void OnDesktopNotificationsChanged(bool value) => _ = SaveAsync();
    partial void OnNotificationSoundChanged(bool value) => _ = SaveAsync();
    partial void OnStartAtLoginChanged(bool value) => _ = SaveAsync();
    partial void OnPlayRingtoneChanged(bool value) => _ = SaveAsync();

    partial void OnShowInSystemTrayChanged(bool value)
    {
        if (_isLoading) return;
        _ = SaveAsync();
        // Besides saving, asks the running App to apply the tray choice; nothing is applied when
        // the current application is not that App type.
        if (Application.Current is App app)
            _ = app.UpdateSystemTrayPreferenceAsync(value);
    }

    partial void OnKeepAppOnTopChanged(bool value)
    {
        if (_isLoading) return;
        _ = SaveAsync();
        if (Application.Current is App app)
            _ = app.UpdateKeepAppOnTopPreferenceAsync(value);
    }

    // ─── Audio devices ──────────────────────────────────────────────────────

    private void LoadAudioDevices()
    {
        // Without device selection the lists stay empty and ShowDevicePickers is false.
        if (_audioService == null || !_audioService.SupportsDeviceSelection) return;
        var devices = _audioService.GetAvailableDevices();
        // Device ids carry their direction as an "in_" or "out_" prefix.
        foreach (var device in devices.Where(d => d.Id.StartsWith("in_")))
            AvailableInputDevices.Add(device);
        // A device whose id has neither prefix appears in neither list.
        foreach (var device in devices.Where(d => d.Id.StartsWith("out_")))
            AvailableOutputDevices.Add(device);
    }

    /// <summary>With the default device in use, a chosen device is kept but not applied.</summary>
    private async Task ApplyDeviceAsync(AudioDevice? device, bool input)
    {
        // Returns quietly when there is no service, no pick, or the default device is in use; a
        // failed switch is only logged.
        if (_audioService == null || device == null || UseDefaultAudioDevice) return;
        try
        {
            if (input)
                await _audioService.SetInputDeviceAsync(device.Id);
            else
                await _audioService.SetOutputDeviceAsync(device.Id);
        }
        catch (Exception ex)
        {
            _logger?.LogWarning(ex, "Could not select audio device {DeviceId}", device.Id);
        }
    }

    /// <summary>
    /// Turning the default off applies both picked devices at once; turning it on only saves and
    /// makes no audio service call.
    /// </summary>
    partial void OnUseDefaultAudioDeviceChanged(bool value)
    {
        if (_isLoading) return;
        _ = SaveAsync();
        if (!value)
        {
            _ = ApplyDeviceAsync(SelectedInputDevice, input: true);
            _ = ApplyDeviceAsync(SelectedOutputDevice, input: false);
        }
    }

    partial void OnSelectedInputDeviceChanged(AudioDevice? value)
    {
        if (_isLoading) return;
        _ = SaveAsync();
        // ApplyDeviceAsync ignores a null pick, and also ignores the pick while the default device
        // is in use, though the pick is still saved.
        _ = ApplyDeviceAsync(value, input: true);
    }

    partial void OnSelectedOutputDeviceChanged(AudioDevice? value)
    {
        if (_isLoading) return;
        _ = SaveAsync();
        _ = ApplyDeviceAsync(value, input: false);
    }

    // ─── tel: links ─────────────────────────────────────────────────────────

    private void RefreshProtocolStatus()
    {
        if (_protocolRegistrationService == null) return;
        IsTelProtocolHandler = _protocolRegistrationService.IsTelProtocolHandler();
        // The text follows the value just read from the registration service.
        ProtocolStatusText = IsTelProtocolHandler
            ? "This app opens tel: links."
            : "This app does not open tel: links.";
    }

    private void RegisterTelProtocol()
    {
        if (_protocolRegistrationService == null) return;
        // A failure is only logged; the status is read again either way, so the switch shows the
        // actual registration.
        if (!_protocolRegistrationService.RegisterTelProtocol())
            _logger?.LogWarning("Registering as the tel: handler failed");
        RefreshProtocolStatus();
    }

    private void UnregisterTelProtocol()
    {
        if (_protocolRegistrationService == null) return;
        if (!_protocolRegistrationService.UnregisterTelProtocol())
            _logger?.LogWarning("Removing the tel: handler failed");
        RefreshProtocolStatus();
    }

    private void CheckProtocolStatus()
    {
        IsCheckingStatus = true;
        try
        {
            RefreshProtocolStatus();
        }
        finally
        {
            // Cleared in finally so an exception from the status check does not leave the flag
            // set.
            IsCheckingStatus = false;
        }
    }

    // ─── Click-to-dial ──────────────────────────────────────────────────────

    partial void OnEnableClickToDialServerChanged(bool value)
    {
        if (_isLoading) return;
        _ = SaveAsync();
        _ = ApplyClickToDialServerAsync();
    }

    partial void OnClickToDialPortChanged(int value)
    {
        if (_isLoading) return;
        // A new port is only saved; a running listener keeps its port until it is stopped and
        // started again.
        _ = SaveAsync();
    }

    /// <summary>Starts or stops the listener to match the switch; a port change applies on restart.</summary>
    private async Task ApplyClickToDialServerAsync()
    {
        if (_clickToDialService == null) return;
        try
        {
            // Acts only when the switch and the listener disagree. For example, with the switch on
            // and the listener stopped, it calls StartAsync(8787); with both on, it does nothing.
            if (EnableClickToDialServer && !_clickToDialService.IsRunning)
                await _clickToDialService.StartAsync(ClickToDialPort);
            else if (!EnableClickToDialServer && _clickToDialService.IsRunning)
                await _clickToDialService.StopAsync();
        }
        catch (Exception ex)
        {
            _logger?.LogWarning(ex, "Could not change the click-to-dial listener");
        }
        // Read back from the service after the attempt, so a failed start shows "Stopped", and the
        // port shown is the one actually in use, which can differ from ClickToDialPort.
        ServerStatusText = _clickToDialService.IsRunning
            ? $"Listening on port {_clickToDialService.Port}"
            : "Stopped";
    }

    // ─── Log streaming ──────────────────────────────────────────────────────

    partial void OnIsLogStreamingEnabledChanged(bool value)
    {
        if (_isLoading) return;
        _ = SaveAsync();
        _ = ApplyLogStreamingAsync();
    }

    private async Task ApplyLogStreamingAsync()
    {
        if (_remoteLogService == null) return;
        try
        {
            if (IsLogStreamingEnabled)
                LogStreamingReferenceCode = await _remoteLogService.StartStreamingAsync();
            else
            {
                await _remoteLogService.StopStreamingAsync();
                // Cleared only after the stop succeeds; if the stop throws, the old code stays
                // shown.
                LogStreamingReferenceCode = null;
            }
        }
        catch (Exception ex)
        {
            _logger?.LogWarning(ex, "Could not change log streaming");
        }
    }

    // ─── Updates ────────────────────────────────────────────────────────────

    private async Task CheckForUpdates()
    {
        // A second request while a check is running returns at once.
        if (_updateService == null || IsCheckingForUpdates) return;
        IsCheckingForUpdates = true;
        UpdateCheckStatusText = string.Empty;
        try
        {
            await _updateService.CheckForUpdatesAsync();
            // Whether an update is available comes from IsUpdateReady after the check, not from
            // the check call's result.
            IsUpdateAvailable = _updateService.IsUpdateReady;
            UpdateVersionText = IsUpdateAvailable ? $"Version {_updateService.PendingVersion} is ready to install." : string.Empty;
            // Shows either the version line or the latest-version line, never both.
            UpdateCheckStatusText = IsUpdateAvailable ? string.Empty : "You have the latest version.";
        }
        catch (Exception ex)
        {
            _logger?.LogWarning(ex, "Update check failed");
            UpdateCheckStatusText = "Could not check for updates.";
        }
        finally
        {
            IsCheckingForUpdates = false;
        }
    }

    private void ApplyUpdate()
    {
        // Does nothing unless the service already reports an update as ready.
        if (_updateService?.IsUpdateReady == true)
            _updateService.ApplyAndRestart();
    }
}
