/*
 * Backs a voicemail settings page: Shell query parameters supply the extension and voicemail ids,
 * LoadAsync fetches the settings and copies them into bindable properties, and the commands play
 * the greeting, open an audio picker or save. A greeting change and the other settings reach the
 * server as separate update requests, and each successful response replaces the cached settings.
 * The shared MediaPlaybackService plays the greeting, and its completion event clears the playing
 * flag.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows.Input;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using Softphone.Mobile.Core.Helpers;
using Softphone.Mobile.Core.Views;
using Softphone.Shared.Models.Api;
using Softphone.Shared.Services;
using Softphone.Shared.Services.Interfaces;

namespace Softphone.Mobile.Core.ViewModels.Voicemail;

/// <summary>
/// Both ids arrive from navigation as strings and are parsed as GUIDs only when used, so malformed
/// values make loading and saving return early.
/// </summary>
[QueryProperty(nameof(VoicemailId), "voicemailId")]
[QueryProperty(nameof(ExtensionId), "extensionId")]
public class VoicemailSettingsViewModel : BaseViewModel
{
    private readonly IApiClient _apiClient;
    private readonly MediaPlaybackService _player;
    
    /// <summary>
    /// Holds the last server response; it stays null until a load or greeting update succeeds, and
    /// SaveAsync refuses to run while it is null.
    /// </summary>
    private VoicemailSettingsDto? _settings;
    private string _voicemailId = string.Empty;
    private string _extensionId = string.Empty;
    private bool _hasGreeting;
    private string _greetingTitle = "Default Greeting";
    private string? _greetingAudioUrl;
    private bool _isPlayingGreeting;
    private bool _transcribeVoicemails;
    private string _notificationEmail = string.Empty;
    private string? _emailError;
    private int _answerTimeoutSeconds = 30;
    private int _selectedTimeoutIndex;

    /// <summary>
    /// Ordered by ascending seconds, which LoadAsync relies on when it picks the first option at or
    /// above a stored timeout that matches none exactly.
    /// </summary>
    public List<TimeoutOption> TimeoutOptions { get; } = new()
    {
        new(10, "10 seconds"),
        new(15, "15 seconds"),
        new(20, "20 seconds"),
        new(25, "25 seconds"),
        new(30, "30 seconds"),
        new(45, "45 seconds"),
        new(60, "1 minute"),
        new(90, "1 min 30 sec"),
        new(120, "2 minutes")
    };

    private bool _isNotEnabled;
    private bool _isSaving;

    public VoicemailSettingsViewModel(
        ILogger<VoicemailSettingsViewModel> logger, 
        IApiClient apiClient,
        MediaPlaybackService player) : base(logger)
    {
        _apiClient = apiClient;
        _player = player;
        Title = "Voicemail Settings";
        
        ChangeGreetingCommand = new Command(async () => await ChangeGreetingAsync());
        SaveCommand = new Command(async () => await SaveAsync());
        PlayGreetingCommand = new Command(async () => await PlayGreetingAsync());
        StopGreetingCommand = new Command(async () => await StopGreetingAsync());
    }

    public string VoicemailId { get => _voicemailId; set => SetProperty(ref _voicemailId, value); }
    public string ExtensionId { get => _extensionId; set => SetProperty(ref _extensionId, value); }
    public bool HasGreeting { get => _hasGreeting; set => SetProperty(ref _hasGreeting, value); }
    public string GreetingTitle { get => _greetingTitle; set => SetProperty(ref _greetingTitle, value); }
    public string? GreetingAudioUrl { get => _greetingAudioUrl; set => SetProperty(ref _greetingAudioUrl, value); }
    public bool IsPlayingGreeting { get => _isPlayingGreeting; set => SetProperty(ref _isPlayingGreeting, value); }
    public bool TranscribeVoicemails { get => _transcribeVoicemails; set => SetProperty(ref _transcribeVoicemails, value); }
    public string NotificationEmail { get => _notificationEmail; set => SetProperty(ref _notificationEmail, value); }
    public string? EmailError { get => _emailError; set => SetProperty(ref _emailError, value); }
    public int AnswerTimeoutSeconds { get => _answerTimeoutSeconds; set => SetProperty(ref _answerTimeoutSeconds, value); }
    public int SelectedTimeoutIndex
    {
        get => _selectedTimeoutIndex;
        set
        {
            // Only an in-range index that SetProperty reports as changed updates
            // AnswerTimeoutSeconds; for example index 6 sets 60, while -1 leaves the current
            // timeout alone.
            if (SetProperty(ref _selectedTimeoutIndex, value) && value >= 0 && value < TimeoutOptions.Count)
            {
                AnswerTimeoutSeconds = TimeoutOptions[value].Seconds;
            }
        }
    }
    public bool IsNotEnabled { get => _isNotEnabled; set => SetProperty(ref _isNotEnabled, value); }
    public bool IsSaving { get => _isSaving; set => SetProperty(ref _isSaving, value); }
    public MediaPlaybackService Player => _player;

    public ICommand ChangeGreetingCommand { get; }
    public ICommand SaveCommand { get; }
    public ICommand PlayGreetingCommand { get; }
    public ICommand StopGreetingCommand { get; }

    public async Task LoadAsync()
    {
        // A missing or malformed extension id ends loading silently, without marking voicemail as
        // not enabled.
        if (!Guid.TryParse(ExtensionId, out var extId))
            return;

        // An empty GUID voicemail id is treated the same as having no voicemail box.
        if (!Guid.TryParse(VoicemailId, out var vmId) || vmId == Guid.Empty)
        {
            IsNotEnabled = true;
            return;
        }

        try
        {
            IsBusy = true;
            IsNotEnabled = false;
            _settings = await _apiClient.GetVoicemailSettingsAsync(extId, vmId);

            // A null AudioPrompt means no custom greeting, so the title falls back to the default
            // text and there is no URL to play.
            HasGreeting = _settings.AudioPrompt != null;
            GreetingTitle = _settings.AudioPrompt?.Title ?? "Default Greeting";
            GreetingAudioUrl = _settings.AudioPrompt?.AudioUrl;
            TranscribeVoicemails = _settings.TranscribeVoicemails;
            NotificationEmail = _settings.NotificationEmail ?? string.Empty;
            AnswerTimeoutSeconds = _settings.AnswerTimeoutSeconds;

            var selectedIndex = TimeoutOptions.FindIndex(t => t.Seconds == AnswerTimeoutSeconds);
            // The backing field is set directly so the setter does not overwrite the loaded
            // timeout: a stored 40 selects the 45-second option while AnswerTimeoutSeconds stays
            // 40, and a value above 120 leaves the index at -1.
            _selectedTimeoutIndex = selectedIndex >= 0 ? selectedIndex : TimeoutOptions.FindIndex(t => t.Seconds >= AnswerTimeoutSeconds);
            OnPropertyChanged(nameof(SelectedTimeoutIndex));
        }
        catch (NotFoundException)
        {
            // A NotFoundException is read as voicemail being off for this extension and is shown
            // through IsNotEnabled rather than as an error.
            _logger.LogInformation("Voicemail not enabled for extension {ExtensionId}", ExtensionId);
            IsNotEnabled = true;
        }
        catch (Exception ex)
        {
            // Other failures are only logged, with no message shown to the user.
            _logger.LogError(ex, "Failed to load voicemail settings");
        }
        finally
        {
            IsBusy = false;
        }
    }

    public void OnDisappearing()
    {
        // Stop any greeting playback and reset UI when leaving the page
        _ = _player.StopAsync();
        // The flag is cleared at once rather than after StopAsync finishes, because the stop task
        // is discarded.
        IsPlayingGreeting = false;
    }

    /// <summary>
    /// Called with the audio chosen in the picker; the request carries only GreetingAudioId, so the
    /// other fields on the page are not submitted, and only the greeting fields are refreshed from
    /// the response.
    /// </summary>
    public async Task HandleAudioSelectedAsync(AudioLibraryItemDto selectedAudio)
    {
        if (!Guid.TryParse(ExtensionId, out var extensionId))
        {
            _logger.LogWarning("Cannot save greeting without a valid ExtensionId");
            return;
        }

        try
        {
            IsSaving = true;
            _logger.LogInformation("Greeting selected: {AudioName} ({AudioId})", selectedAudio.Name, selectedAudio.Id);
            
            var updates = new UpdateVoicemailSettingsRequest
            {
                GreetingAudioId = selectedAudio.Id
            };

            _settings = await _apiClient.UpdateVoicemailSettingsAsync(extensionId, updates);
            HasGreeting = _settings.AudioPrompt != null;
            GreetingTitle = _settings.AudioPrompt?.Title ?? "Default Greeting";
            GreetingAudioUrl = _settings.AudioPrompt?.AudioUrl;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Failed to update greeting");
        }
        finally
        {
            IsSaving = false;
        }
    }

    private async Task ChangeGreetingAsync()
    {
        try
        {
            // Services come from the running MAUI app; without an app handler, navigation is
            // skipped and nothing is logged.
            var services = Application.Current?.Handler?.MauiContext?.Services;
            if (services == null) return;

            var page = services.GetRequiredService<AudioPickerPage>();
            // The picker's view model receives the audio type and this extension id before the
            // page is pushed, so both are set by the time it appears.
            if (page.BindingContext is AudioPickerViewModel vm)
            {
                vm.AudioType = "greeting";
                vm.ExtensionId = ExtensionId;
            }
            
            await Shell.Current.Navigation.PushAsync(page);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Failed to navigate to audio picker");
        }
    }

    private async Task PlayGreetingAsync()
    {
        // With no URL, which is the case when no custom greeting is set, play does nothing.
        if (string.IsNullOrEmpty(GreetingAudioUrl)) return;

        try
        {
            await _player.LoadUrlAsync(GreetingAudioUrl, new MediaMetadata(GreetingTitle, "Voicemail Greeting"));
            await _player.PlayAsync();
            IsPlayingGreeting = true;

            // Resetting UI when playback completes
            _player.PlaybackCompleted -= OnPlaybackCompleted;
            _player.PlaybackCompleted += OnPlaybackCompleted;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Failed to play greeting");
        }
    }

    private async Task StopGreetingAsync()
    {
        await _player.StopAsync();
        IsPlayingGreeting = false;
    }

    private void OnPlaybackCompleted(object? sender, EventArgs e)
    {
        // Dispatched to the main thread so the bound flag changes on the UI thread whichever
        // thread raises the event.
        MainThread.BeginInvokeOnMainThread(() =>
        {
            IsPlayingGreeting = false;
        });
    }

    private async Task SaveAsync()
    {
        // Validate email format if provided
        if (!string.IsNullOrWhiteSpace(NotificationEmail) && !IsValidEmail(NotificationEmail.Trim()))
        {
            // Validation runs on the trimmed text; a whitespace-only email skips it and is later
            // sent as an empty string.
            EmailError = "Please enter a valid email address";
            return;
        }
        EmailError = null;

        // Checks run in the order email, extension id, loaded settings, so an email error shows
        // even when the id is invalid.
        if (!Guid.TryParse(ExtensionId, out var extensionId))
        {
            _logger.LogWarning("Cannot save voicemail settings without a valid ExtensionId");
            return;
        }

        // Without loaded settings the fields hold defaults, so saving would replace stored values.
        if (_settings == null)
        {
            _logger.LogWarning("Cannot save voicemail settings before they have loaded");
            await Ui.AlertAsync("Error", "Settings could not be loaded. Please try again.", "OK");
            return;
        }

        try
        {
            IsSaving = true;

            // The greeting is not part of this request; it is updated separately through
            // HandleAudioSelectedAsync.
            var request = new UpdateVoicemailSettingsRequest
            {
                TranscribeVoicemails = TranscribeVoicemails,
                NotificationEmail = NotificationEmail?.Trim() ?? string.Empty,
                AnswerTimeoutSeconds = AnswerTimeoutSeconds
            };

            _settings = await _apiClient.UpdateVoicemailSettingsAsync(extensionId, request);

            // Navigation back happens only after a successful update; on failure the user stays on
            // the page.
            await Shell.Current.GoToAsync("..");
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Failed to save voicemail settings");
            if (Application.Current?.Windows.FirstOrDefault()?.Page is Page page)
            {
                await Ui.AlertAsync("Error", "Failed to save settings. Please try again.", "OK");
            }
        }
        finally
        {
            IsSaving = false;
        }
    }

    private static bool IsValidEmail(string email)
    {
        return Regex.IsMatch(email, @"^[^@\s]+@[^@\s]+\.[^@\s]+$");
    }
}
