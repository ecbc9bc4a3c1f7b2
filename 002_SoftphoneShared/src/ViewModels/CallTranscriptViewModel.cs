using CommunityToolkit.Mvvm.ComponentModel;
using DataModels.ApiModels.SoftPhone;
using Microsoft.Extensions.Logging;
using Softphone.Shared.Services;

namespace Softphone.Shared.ViewModels;

/// <summary>
/// The full transcript of one call for the transcript page: its segments, or the whole text when
/// the transcript has no segments, with its language and overall confidence.
/// </summary>
public partial class CallTranscriptViewModel : ObservableObject
{
    private readonly ICallHistoryApiService _callHistoryApiService;
    private readonly ILogger<CallTranscriptViewModel>? _logger;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(LanguageText), nameof(ConfidenceText), nameof(FullTranscriptText))]
    private CallTranscriptDto? _transcript;

    [ObservableProperty]
    private bool _isLoading;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasError))]
    private string? _errorMessage;

    public CallTranscriptViewModel(
        ICallHistoryApiService callHistoryApiService,
        ILogger<CallTranscriptViewModel>? logger = null)
    {
        _callHistoryApiService = callHistoryApiService;
        _logger = logger;
    }

    public bool HasError => !string.IsNullOrEmpty(ErrorMessage);

    public string? LanguageText =>
        string.IsNullOrEmpty(Transcript?.LanguageCode) ? null : $"Language: {Transcript.LanguageCode}";

    public string? ConfidenceText =>
        Transcript?.ConfidenceScore is { } confidence ? $"Confidence: {confidence:P0}" : null;

    public string FullTranscriptText => Transcript?.FullTranscript ?? string.Empty;

    /// <summary>
    /// Loads the transcript of the call; a call without one, or a failed request, leaves
    /// Transcript null and sets ErrorMessage.
    /// </summary>
    public async Task LoadAsync(Guid systemCallId, Guid? extensionId = null)
    {
        IsLoading = true;
        ErrorMessage = null;
        try
        {
            Transcript = await _callHistoryApiService.GetCallTranscriptAsync(systemCallId, extensionId);
            if (Transcript is null)
                ErrorMessage = "No transcript is available for this call.";
        }
        catch (Exception ex)
        {
            _logger?.LogError(ex, "Failed to load transcript for call {SystemCallId}", systemCallId);
            ErrorMessage = "The transcript could not be loaded.";
        }
        finally
        {
            IsLoading = false;
        }
    }
}
