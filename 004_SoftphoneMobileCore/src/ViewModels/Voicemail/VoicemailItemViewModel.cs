/*
 * Wraps one voicemail DTO for display, deriving caller, time, duration and transcription text
 * directly from Item on each read. Only IsPlaying goes through SetProperty; other derived values
 * such as PlayButtonIcon need an explicit NotifyPropertyChanged call to refresh bindings.
 */
using Microsoft.Extensions.Logging;
using Softphone.Shared.Models.Api;

namespace Softphone.Mobile.Core.ViewModels.Voicemail;

public class VoicemailItemViewModel : BaseViewModel
{
    private bool _isPlaying;

    public VoicemailItemViewModel(VoicemailItemDto item, ILogger logger, string? accountName = null, Guid extensionId = default) : base(logger)
    {
        Item = item;
        // A null account name becomes empty, so HasAccountName reports false.
        AccountName = accountName ?? string.Empty;
        ExtensionId = extensionId;
    }

    public VoicemailItemDto Item { get; }
    public string AccountName { get; }
    public Guid ExtensionId { get; }
    public bool HasAccountName => !string.IsNullOrEmpty(AccountName);

    public bool IsPlaying
    {
        get => _isPlaying;
        set => SetProperty(ref _isPlaying, value);
    }

    public string CallerName => string.IsNullOrEmpty(Item.CallerId) ? "Unknown" : Item.CallerId;
    /// <summary>
    /// Month name and AM/PM follow the current culture.
    /// </summary>
    public string ReceivedTime => Item.RecordedAt.ToString("MMM dd, h:mm tt");
    /// <summary>
    /// The mm format drops hours: 75 seconds shows 01:15, but 3725 seconds shows 02:05.
    /// </summary>
    public string Duration => TimeSpan.FromSeconds((long)Item.DurationSeconds).ToString(@"mm\:ss");
    public bool IsUnread => !Item.IsRead;
    public bool HasTranscription => !string.IsNullOrEmpty(Item.Transcription);
    /// <summary>
    /// An empty but non-null transcription returns an empty string rather than the fallback, even
    /// though HasTranscription is false.
    /// </summary>
    public string TranscriptionText => Item.Transcription ?? "No transcription available";
    public string PlayButtonIcon => IsPlaying ? "pause_circle.png" : "play_circle.png";

    public void NotifyPropertyChanged(string propertyName)
    {
        OnPropertyChanged(propertyName);
    }
}
