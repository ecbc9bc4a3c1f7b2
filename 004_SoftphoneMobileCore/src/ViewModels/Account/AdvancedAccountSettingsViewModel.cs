using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using DataModels.Enums;
using Microsoft.Extensions.Logging;
using Microsoft.Maui.Controls;
using Softphone.Mobile.Core.Helpers;
using Softphone.Mobile.Core.ViewModels.Settings;
using Softphone.Shared.Models;
using Softphone.Shared.Services.Codecs;
using Softphone.Shared.Services.Interfaces;
using System.Collections.ObjectModel;
using Alert = Softphone.Mobile.Core.Helpers.Ui;

namespace Softphone.Mobile.Core.ViewModels.Account;

/// <summary>
/// Advanced per-account call-handling knobs (codec priority, DTMF
/// transport, voicemail / MWI). Sibling of the registration-side
/// AddAccountViewModel / EditAccountViewModel.
///
/// Codecs are held in an ObservableCollection with move-up/down so
/// the user can reorder. Save flows through
/// ISipAccountService.SetCodecPreferences / SetDtmfMode.
/// </summary>
public partial class AdvancedAccountSettingsViewModel : BaseViewModel, IQueryAttributable
{
    private readonly ISipAccountService _sipAccountService;
    private readonly ICodecRegistry _codecRegistry;

    private SipAccount? _account;
    private DtmfModeOption? _selectedDtmfMode;
    private bool _isOffNet;
    private string? _voicemailShortcode = string.Empty;
    private string? _mwiSubscribeUriOverride = string.Empty;
    private bool _mwiSubscribeEnabled = true;
    private bool _isSaving;

    /// <summary>
    /// Ordered list of audio codecs — first = SDP priority 1. The
    /// rows here are pulled from <see cref="ICodecRegistry.Available"/>
    /// filtered to audio codecs, then partitioned: the account's
    /// configured EnabledInOrder set first (checked), the
    /// remaining-but-registered codecs second (unchecked).
    /// </summary>
    public ObservableCollection<CodecRow> Codecs { get; }

    public ObservableCollection<DtmfModeOption> DtmfModeOptions { get; }

    public DtmfModeOption? SelectedDtmfMode
    {
        get => _selectedDtmfMode;
        set => SetProperty(ref _selectedDtmfMode, value);
    }

    /// <summary>Off-net flag — true when the account is not on-net.</summary>
    public bool IsOffNet
    {
        get => _isOffNet;
        set => SetProperty(ref _isOffNet, value);
    }

    /// <summary>This-account voicemail code (*97, *62, etc.).</summary>
    public string? VoicemailShortcode
    {
        get => _voicemailShortcode;
        set => SetProperty(ref _voicemailShortcode, value);
    }

    /// <summary>Optional override for the SUBSCRIBE target.</summary>
    public string? MwiSubscribeUriOverride
    {
        get => _mwiSubscribeUriOverride;
        set => SetProperty(ref _mwiSubscribeUriOverride, value);
    }

    /// <summary>Whether to send SUBSCRIBE Event:message-summary at all.
    /// Defaults ON.</summary>
    public bool MwiSubscribeEnabled
    {
        get => _mwiSubscribeEnabled;
        set => SetProperty(ref _mwiSubscribeEnabled, value);
    }

    /// <summary>Set by the page when it pushes this view (modal flow).
    /// Called after a successful save so the page can pop itself.
    /// Null when navigation comes from a real Shell route — the
    /// VM falls back to Shell.GoToAsync("..").</summary>
    public Action? OnDismiss { get; set; }

    /// <summary>True while SaveAsync is writing changes. Guards
    /// against a double-tap kicking off concurrent saves.</summary>
    public bool IsSaving
    {
        get => _isSaving;
        set => SetProperty(ref _isSaving, value);
    }

    public AdvancedAccountSettingsViewModel(
        ILogger<AdvancedAccountSettingsViewModel> logger,
        ISipAccountService sipAccountService,
        ICodecRegistry codecRegistry)
        : base(logger)
    {
        Codecs = new ObservableCollection<CodecRow>();
        DtmfModeOptions = new ObservableCollection<DtmfModeOption>
        {
            new(DtmfMode.Auto, "Auto (recommended)"),
            new(DtmfMode.Rfc4733, "RFC 4733 (RTP events)"),
            new(DtmfMode.SipInfo, "SIP INFO"),
        };
        _sipAccountService = sipAccountService;
        _codecRegistry = codecRegistry;
        Title = "Advanced Settings";
    }

    public void ApplyQueryAttributes(IDictionary<string, object> query)
    {
        if (query is not null &&
            query.TryGetValue("account", out var raw) &&
            raw is SipAccount account)
        {
            LoadAccount(account);
        }
        else
        {
            // Nothing is loaded in this case, so the view keeps any earlier state and Save refuses
            // to run while no account has been loaded.
            _logger.LogWarning("Advanced settings opened without an 'account' parameter");
        }
    }

    /// <summary>
    /// Public load entrypoint that the modal presenter calls directly
    /// with a fully-initialised SipAccount.
    /// </summary>
    public void LoadAccount(SipAccount account)
    {
        _account = account;

        LoadCodecs(account);

        // A mode with no matching option falls back to the first entry, Auto.
        SelectedDtmfMode = DtmfModeOptions.FirstOrDefault(o => o.Mode == account.DtmfMode)
                           ?? DtmfModeOptions[0];

        // Only an explicit false makes the account off-net. This flag decides whether Save writes
        // the voicemail and MWI fields.
        IsOffNet = account.IsOnNet == false;
        // Null strings become empty so the entry fields never bind to null.
        VoicemailShortcode = account.VoicemailShortcode ?? string.Empty;
        MwiSubscribeUriOverride = account.MwiSubscribeUriOverride ?? string.Empty;
        MwiSubscribeEnabled = account.MwiSubscribeEnabled;
    }

    private void LoadCodecs(SipAccount account)
    {
        // Cleared first so loading again replaces the rows instead of appending to them.
        Codecs.Clear();

        var available = _codecRegistry.Available
            .Where(c => c.IsAudio)
            .ToList();

        // With no saved preferences, the default set decides which rows start checked.
        var enabledOrder = (account.CodecPreferences
                            ?? CodecPreferences.Default())
                .EnabledInOrder;

        // Configured codes missing from the registry are dropped. For example, registry [A,B,C]
        // and EnabledInOrder [C,X,A] give rows C(on), A(on), B(off).
        var enabled = enabledOrder
            .Select(code => available.FirstOrDefault(d => d.DomainCodec == code))
            .Where(d => d is not null)
            .Cast<ICodecDefinition>()
            .ToList();

        foreach (var d in enabled)
            Codecs.Add(new CodecRow(d, isEnabled: true));

        foreach (var d in available)
        {
            if (enabled.Contains(d)) continue;
            Codecs.Add(new CodecRow(d, isEnabled: false));
        }

        RefreshPositionFlags();
    }

    private void RefreshPositionFlags()
    {
        // Must run after every reorder. With one row, both flags are true; with no rows, nothing
        // is set.
        for (int i = 0; i < Codecs.Count; i++)
        {
            Codecs[i].IsAtTop    = i == 0;
            Codecs[i].IsAtBottom = i == Codecs.Count - 1;
        }
    }

    [RelayCommand]
    private void MoveUp(CodecRow row)
    {
        if (row is null) return;
        int idx = Codecs.IndexOf(row);
        // Also returns for a row not in the list, because IndexOf gives -1.
        if (idx <= 0) return;
        Codecs.Move(idx, idx - 1);
        RefreshPositionFlags();
    }

    [RelayCommand]
    private void MoveDown(CodecRow row)
    {
        if (row is null) return;
        int idx = Codecs.IndexOf(row);
        // idx < 0 ignores a row not in the list; the upper bound keeps the last row in place.
        if (idx < 0 || idx >= Codecs.Count - 1) return;
        Codecs.Move(idx, idx + 1);
        RefreshPositionFlags();
    }

    [RelayCommand]
    private async Task Save()
    {
        if (_account is null)
        {
            _logger.LogWarning("Cannot save advanced settings: no account loaded");
            return;
        }
        // Checked before IsSaving is set, so a second tap while the awaited calls are running
        // returns at once.
        if (IsSaving) return;

        try
        {
            IsSaving = true;

            // Pull enabled rows in Codecs order — that becomes the
            // SDP offer priority (1..N).
            var enabled = Codecs.Where(r => r.IsEnabled).Select(r => r.Codec).ToList();
            if (enabled.Count == 0)
            {
                // Don't allow saving zero enabled codecs.
                if (Application.Current?.Windows.FirstOrDefault()?.Page is { } p0)
                    await Alert.AlertAsync("Codec settings",
                        "At least one codec must be enabled.", "OK");
                // Returns before any service call, so DTMF and voicemail edits are not written
                // either, and the view stays open.
                return;
            }
            // Row order is the priority order. For example, rows [A on, B off, C on] save as A, C.
            var prefs = new CodecPreferences { EnabledInOrder = enabled };
            await _sipAccountService.SetCodecPreferencesAsync(_account.Id, prefs);
            _logger.LogInformation("Updated codec preferences for account {AccountId}: {Codecs}",
                _account.Id, string.Join(",", enabled));

            // If no option is selected, Auto is saved.
            var dtmf = SelectedDtmfMode?.Mode ?? DtmfMode.Auto;
            await _sipAccountService.SetDtmfModeAsync(_account.Id, dtmf);
            _logger.LogInformation("Updated DTMF mode for account {AccountId}: {Mode}",
                _account.Id, dtmf);

            // Off-net fields go through a single call.
            if (IsOffNet)
            {
                // When on-net, voicemail and MWI edits are never sent.
                await _sipAccountService.SetMwiConfigAsync(
                    _account.Id,
                    MwiSubscribeEnabled,
                    MwiSubscribeUriOverride,
                    VoicemailShortcode);
                _logger.LogInformation("Updated off-net voicemail config for account {AccountId}",
                    _account.Id);
            }

            // Modal callers supply OnDismiss to close the popup.
            // Shell-route callers leave it null and use Shell.GoToAsync.
            if (OnDismiss is not null)
                OnDismiss();
            else
                await Shell.Current.GoToAsync("..");
        }
        catch (Exception ex)
        {
            // The calls run one after another, so any that finished before the exception stay
            // applied.
            _logger.LogError(ex, "Failed to save advanced account settings");
            // The alert shows only when a window with a page exists; otherwise the error is only
            // logged.
            if (Application.Current?.Windows.FirstOrDefault()?.Page is { } p2)
                await Alert.AlertAsync("Error",
                    "Failed to save settings. Please try again.", "OK");
        }
        finally
        {
            // Runs on the early validation return and on failure too, so the user can try to save
            // again.
            IsSaving = false;
        }
    }
}
