/*
 * Shows one past call by reading its record from the local call history through the call-state
 * service and then, when the call has a server id and a history API is present, its detail,
 * transcript summary and recording from the portal. Setting RecordId or SystemCallId starts
 * LoadAsync, so the route query or the desktop shell drives loading. The computed display
 * properties all read the private _record field, and RaiseRecordProperties tells the view when
 * that field changes. Commands open the recording in the browser, go to the transcript page, open
 * add-contact, or dial the number back from the same account.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using DataModels.ApiModels.SoftPhone;
using Microsoft.Extensions.Logging;
using Softphone.Shared.Models;
using Softphone.Shared.Models.Api;
using Softphone.Shared.Services;
using Softphone.Shared.Services.Interfaces;

namespace Softphone.Shared.ViewModels;

/// <summary>
/// One call from the history: who, when, how long, how it ended, and, when the portal has them,
/// its recording and transcript. Loads when the record id is set (by the route or by the desktop
/// shell) and again when the server call id arrives.
/// </summary>
[QueryProperty(nameof(RecordId), "recordId")]
[QueryProperty(nameof(SystemCallId), "systemCallId")]
public partial class CallHistoryDetailViewModel : BaseViewModel
{
    private readonly ICallStateService _callStateService;
    private readonly ICallHistoryApiService? _callHistoryApiService;
    private readonly MediaPlaybackService? _player;
    private readonly IBrowserService? _browserService;
    /// <summary>
    /// Plain field, not an observable property: every assignment must be followed by
    /// RaiseRecordProperties or the bound labels keep their old values.
    /// </summary>
    private CallRecord? _record;

    /// <summary>
    /// Any new value starts a load through OnRecordIdChanged, whether the route query or code sets
    /// it.
    /// </summary>
    [ObservableProperty]
    private string? _recordId;

    /// <summary>
    /// Route string used only when the local record carries no server call id of its own.
    /// </summary>
    [ObservableProperty]
    private string? _systemCallId;

    [ObservableProperty]
    private CallDetailDto? _callDetail;

    [ObservableProperty]
    private string? _recordingUrl;

    [ObservableProperty]
    private string? _errorMessage;

    public CallHistoryDetailViewModel(
        ICallStateService callStateService,
        ICallHistoryApiService? callHistoryApiService = null,
        MediaPlaybackService? player = null,
        IBrowserService? browserService = null,
        ILogger<CallHistoryDetailViewModel>? logger = null)
        : base(logger)
    {
        _callStateService = callStateService;
        _callHistoryApiService = callHistoryApiService;
        _player = player;
        _browserService = browserService;
        Title = "Call Details";
    }

    public MediaPlaybackService? Player => _player;

    public bool HasData => _record != null;
    public bool HasError => !string.IsNullOrEmpty(ErrorMessage);
    public bool HasRecording => !string.IsNullOrEmpty(RecordingUrl);
    public bool HasTranscript => !string.IsNullOrWhiteSpace(CallDetail?.TranscriptSummary);

    public string ContactName => _record?.GetContactDisplayName() ?? string.Empty;
    public string ContactNumber => _record?.GetContactNumber() ?? string.Empty;

    /// <summary>Only a caller known by number alone can be added as a contact.</summary>
    public bool CanAddContact => _record != null && ContactName == ContactNumber;

    /// <summary>
    /// A missed call gets the missed icon whatever its direction; otherwise inbound gives the
    /// incoming icon and anything else the outgoing one.
    /// </summary>
    public string CallTypeIcon => _record == null ? string.Empty
        : _record.IsMissed ? "icon_call_missed"
        : _record.Direction == CallDirection.Inbound ? "icon_call_incoming" : "icon_call_outgoing";

    /// <summary>For example "Incoming · 13/12/2026 14:05".</summary>
    public string CallMetaLine => _record == null ? string.Empty
        : $"{(_record.IsMissed ? "Missed" : _record.Direction == CallDirection.Inbound ? "Incoming" : "Outgoing")} · {_record.StartTime.ToLocalTime():g}";

    /// <summary>
    /// Under an hour uses two-digit minutes, from an hour up drops to single-digit hours: 65 s
    /// gives "01:05", 3725 s gives "1:02:05".
    /// </summary>
    public string DurationFormatted => _record == null ? string.Empty
        : _record.Duration.TotalHours >= 1 ? _record.Duration.ToString(@"h\:mm\:ss") : _record.Duration.ToString(@"mm\:ss");

    public string DispositionText => _record == null ? string.Empty
        : _record.IsMissed ? "Missed" : _record.EndReason.ToString();

    /// <summary>
    /// The load is started and not awaited; LoadAsync catches its own failures. When both ids
    /// arrive, two loads run, and only the later one sees both values.
    /// </summary>
    partial void OnRecordIdChanged(string? value) => _ = LoadAsync();

    partial void OnSystemCallIdChanged(string? value) => _ = LoadAsync();

    partial void OnCallDetailChanged(CallDetailDto? value) => OnPropertyChanged(nameof(HasTranscript));

    partial void OnRecordingUrlChanged(string? value) => OnPropertyChanged(nameof(HasRecording));

    partial void OnErrorMessageChanged(string? value) => OnPropertyChanged(nameof(HasError));

    /// <summary>
    /// Reads the record from the local history, then the detail and recording from the portal
    /// when the call has a server id. A portal failure leaves the local details shown.
    /// </summary>
    public async Task LoadAsync()
    {
        // A missing or non-Guid id returns at once and leaves whatever was shown before.
        if (!Guid.TryParse(RecordId, out var recordId)) return;
        try
        {
            ErrorMessage = null;
            _record = await _callStateService.GetCallRecordAsync(recordId);
            if (_record == null)
            {
                ErrorMessage = "This call is no longer in the history.";
            }
            // Raised before the null check so an emptied view also refreshes when the record is
            // gone.
            RaiseRecordProperties();
            if (_record == null) return;

            RecordingUrl = _record.RecordingUrl;
            // The record's own server id wins over the route's; for example, a record without one
            // and a route value parsing to a Guid uses the route value.
            var systemCallId = _record.SystemCallId
                ?? (Guid.TryParse(SystemCallId, out var parsed) ? parsed : null);
            if (systemCallId is not { } callId || _callHistoryApiService == null) return;

            CallDetail = await _callHistoryApiService.GetCallDetailAsync(callId, _record.AccountId);
            // The portal is asked for a recording only when the local record has no URL.
            RecordingUrl ??= await _callHistoryApiService.GetRecordingUrlAsync(callId, _record.AccountId);
            if (HasRecording && _player != null)
                await _player.LoadUrlAsync(RecordingUrl!, new MediaMetadata(ContactName, CallMetaLine));
        }
        catch (Exception ex)
        {
            // If the portal step throws, _record stays set, so the local details remain on screen
            // next to the error.
            _logger?.LogWarning(ex, "[CallDetailVM] Could not load call {RecordId}", RecordId);
            ErrorMessage = "Could not load the call details.";
        }
    }

    private void RaiseRecordProperties()
    {
        OnPropertyChanged(nameof(HasData));
        OnPropertyChanged(nameof(ContactName));
        OnPropertyChanged(nameof(ContactNumber));
        OnPropertyChanged(nameof(CanAddContact));
        OnPropertyChanged(nameof(CallTypeIcon));
        OnPropertyChanged(nameof(CallMetaLine));
        OnPropertyChanged(nameof(DurationFormatted));
        OnPropertyChanged(nameof(DispositionText));
    }

    /// <summary>Opens the recording in the browser, which saves it.</summary>
    [RelayCommand]
    private async Task DownloadRecording()
    {
        // HasRecording means RecordingUrl is non-empty, which the null-forgiving operator below
        // relies on.
        if (!HasRecording || _browserService == null) return;
        await _browserService.OpenAsync(RecordingUrl!, Softphone.Shared.Services.Interfaces.BrowserLaunchMode.SystemPreferred);
    }

    [RelayCommand]
    private async Task ViewFullTranscript()
    {
        // The record's server id is preferred; the route string is passed on as it stands,
        // unparsed.
        var systemCallId = _record?.SystemCallId?.ToString() ?? SystemCallId;
        if (string.IsNullOrEmpty(systemCallId)) return;
        try
        {
            await Shell.Current.GoToAsync($"CallTranscript?systemCallId={Uri.EscapeDataString(systemCallId)}");
        }
        catch (Exception ex)
        {
            _logger?.LogWarning(ex, "[CallDetailVM] Could not open the transcript");
        }
    }

    [RelayCommand]
    private async Task AddToAddressBook()
    {
        if (_record == null) return;
        try
        {
            await Shell.Current.GoToAsync($"add-contact?number={Uri.EscapeDataString(ContactNumber)}&accountId={Uri.EscapeDataString(_record.AccountId.ToString())}");
        }
        catch (Exception ex)
        {
            _logger?.LogWarning(ex, "[CallDetailVM] Could not open add-contact");
        }
    }

    /// <summary>Calls the other party back from the same account, as the history list does.</summary>
    [RelayCommand]
    private async Task CallBack()
    {
        if (_record == null) return;
        try
        {
            // The fresh nonce makes each call-back route unique, so two call-backs to the same
            // number never produce the same query string.
            await Shell.Current.GoToAsync($"//main/dial?number={Uri.EscapeDataString(ContactNumber)}&accountId={Uri.EscapeDataString(_record.AccountId.ToString())}&autodial=true&nonce={Guid.NewGuid():N}");
        }
        catch (Exception ex)
        {
            _logger?.LogWarning(ex, "[CallDetailVM] Could not call back {Number}", ContactNumber);
        }
    }
}
