/*
 * Lets the user pick or create an audio item for one extension, then returns it to the previous
 * Shell page. There are four sources: the server library, an uploaded device file, text-to-speech
 * generated from a script and a chosen voice, and a local recording. Shell navigation supplies
 * AudioType and ExtensionId, and every server call first needs ExtensionId to parse as a non-empty
 * Guid. Successful upload, generation and recording saves all end in SelectAudioAsync, which
 * navigates back with the chosen item. One shared MediaPlaybackService plays library items,
 * previews and recordings, and Dispose releases its completion handler, the recording timer and
 * the preview temp files.
 */
using System.Collections.ObjectModel;
using System.Windows.Input;
using Microsoft.Extensions.Logging;
using Microsoft.Maui.Controls;
using Softphone.Mobile.Core.Helpers;
using Softphone.Shared.Models.Api;
using Softphone.Shared.Services;
using Softphone.Shared.Services.Interfaces;

namespace Softphone.Mobile.Core.ViewModels;

/// <summary>
/// ViewModel for the Audio Picker page
/// </summary>
[QueryProperty(nameof(AudioType), "audioType")]
[QueryProperty(nameof(ExtensionId), "extensionId")]
public class AudioPickerViewModel : BaseViewModel {
  private readonly IApiClient _apiClient;
  private readonly MediaPlaybackService _player;
  /// <summary>
  /// Only one completion handler is kept, so it can be removed before the next one is attached and
  /// again in Dispose.
  /// </summary>
  private EventHandler? _playbackCompletedHandler;
  private int _activeTabIndex;
  private string _audioType = string.Empty;
  /// <summary>
  /// Raw query string. It is parsed again on every use by TryGetExtensionId instead of being stored
  /// as a Guid.
  /// </summary>
  private string _extensionId = string.Empty;

  public AudioPickerViewModel(
    Microsoft.Extensions.Logging.ILogger<AudioPickerViewModel> logger,
    IApiClient apiClient,
    MediaPlaybackService player) : base(logger) {
    _apiClient = apiClient;
    _player = player;
    Title = "Select Audio";

    // Commands
    RefreshLibraryCommand = new Command(async () => await LoadAudioLibraryAsync());
    SelectAudioCommand = new Command<AudioLibraryItemDto>(async (audio) => await SelectAudioAsync(audio));
    PlayAudioCommand = new Command<AudioLibraryItemDto>(async (audio) => await PlayAudioAsync(audio));
    UploadAudioCommand = new Command(async () => await UploadAudioAsync());
    GenerateAudioCommand = new Command(async () => await GenerateAudioAsync());
    PreviewAudioCommand = new Command(async () => await PreviewAudioAsync());
    RecordAudioCommand = new Command(async () => await RecordAudioAsync());
    PlayRecordedAudioCommand = new Command(async () => await PlayRecordedAudioAsync());
    // Only this command has a can-execute check. The setters of RecordedAudioPath, RecordingName
    // and IsSavingRecording call ChangeCanExecute so a bound button re-queries CanSaveRecording.
    SaveRecordingCommand = new Command(async () => await SaveRecordingAsync(), () => CanSaveRecording);
  }

  public string AudioType {
    get => _audioType;
    set => SetProperty(ref _audioType, value);
  }

  public string ExtensionId {
    get => _extensionId;
    set => SetProperty(ref _extensionId, value);
  }

  /// <summary>
  /// Succeeds only when ExtensionId parses as a Guid that is not Guid.Empty. Otherwise it logs a
  /// warning and the caller returns without any alert to the user.
  /// </summary>
  private bool TryGetExtensionId(out Guid extensionId) {
    if (Guid.TryParse(ExtensionId, out extensionId) && extensionId != Guid.Empty) {
      return true;
    }
    _logger.LogWarning("AudioPicker operation skipped: ExtensionId is not set");
    return false;
  }

  public int ActiveTabIndex {
    get => _activeTabIndex;
    set => SetProperty(ref _activeTabIndex, value);
  }

  // Library Tab
  public ObservableCollection<AudioLibraryItemDto> AudioLibrary { get; } = new();

  private bool _isLoadingLibrary;
  /// <summary>
  /// Also serves as the reentrancy guard for LoadAudioLibraryAsync, so overlapping refreshes are
  /// dropped rather than queued.
  /// </summary>
  public bool IsLoadingLibrary {
    get => _isLoadingLibrary;
    set => SetProperty(ref _isLoadingLibrary, value);
  }

  // Upload Tab
  private string _uploadName = string.Empty;
  public string UploadName {
    get => _uploadName;
    set => SetProperty(ref _uploadName, value);
  }

  private bool _isUploading;
  public bool IsUploading {
    get => _isUploading;
    set => SetProperty(ref _isUploading, value);
  }

  // Generate Tab
  private string _generateName = string.Empty;
  public string GenerateName {
    get => _generateName;
    set => SetProperty(ref _generateName, value);
  }

  private string _generateScript = string.Empty;
  public string GenerateScript {
    get => _generateScript;
    set => SetProperty(ref _generateScript, value);
  }

  public ObservableCollection<VoiceArtistDto> Voices { get; } = new();

  private VoiceArtistDto? _selectedVoice;
  public VoiceArtistDto? SelectedVoice {
    get => _selectedVoice;
    set => SetProperty(ref _selectedVoice, value);
  }

  private bool _isGenerating;
  public bool IsGenerating {
    get => _isGenerating;
    set => SetProperty(ref _isGenerating, value);
  }

  private bool _isPreviewing;
  public bool IsPreviewing {
    get => _isPreviewing;
    set => SetProperty(ref _isPreviewing, value);
  }

  // Record Tab
  private bool _isRecording;
  public bool IsRecording {
    get => _isRecording;
    set {
      // Dependent properties are raised only when the value actually changed, keeping the button
      // text and colour in step with the recording state.
      if (SetProperty(ref _isRecording, value)) {
        OnPropertyChanged(nameof(RecordButtonText));
        OnPropertyChanged(nameof(RecordButtonColor));
      }
    }
  }

  private string _recordedDuration = "00:00";
  public string RecordedDuration {
    get => _recordedDuration;
    set => SetProperty(ref _recordedDuration, value);
  }

  private string? _recordedAudioPath;
  public string? RecordedAudioPath {
    get => _recordedAudioPath;
    set {
      // A change here affects HasRecordedAudio and CanSaveRecording, so both are re-announced and
      // the save command is re-evaluated.
      if (SetProperty(ref _recordedAudioPath, value)) {
        OnPropertyChanged(nameof(HasRecordedAudio));
        OnPropertyChanged(nameof(CanSaveRecording));
        (SaveRecordingCommand as Command)?.ChangeCanExecute();
      }
    }
  }

  /// <summary>
  /// Tests only that a path is set, not that the file exists. Playback and saving check File.Exists
  /// separately.
  /// </summary>
  public bool HasRecordedAudio => !string.IsNullOrEmpty(RecordedAudioPath);

  private string _recordingName = string.Empty;
  public string RecordingName {
    get => _recordingName;
    set {
      if (SetProperty(ref _recordingName, value)) {
        OnPropertyChanged(nameof(CanSaveRecording));
        (SaveRecordingCommand as Command)?.ChangeCanExecute();
      }
    }
  }

  /// <summary>
  /// All three conditions must hold. For example, a set path with RecordingName "  " gives false,
  /// and so does any state while a save is running.
  /// </summary>
  public bool CanSaveRecording => HasRecordedAudio && !string.IsNullOrWhiteSpace(RecordingName) && !IsSavingRecording;

  private bool _isSavingRecording;
  public bool IsSavingRecording {
    get => _isSavingRecording;
    set {
      if (SetProperty(ref _isSavingRecording, value)) {
        OnPropertyChanged(nameof(CanSaveRecording));
        (SaveRecordingCommand as Command)?.ChangeCanExecute();
      }
    }
  }

  public string RecordButtonText => IsRecording ? "Stop Recording" : "Start Recording";
  public string RecordButtonColor => IsRecording ? "#EF4444" : "#10B981";

  // Player
  public MediaPlaybackService Player => _player;

  private AudioLibraryItemDto? _currentlyPlayingAudio;
  public AudioLibraryItemDto? CurrentlyPlayingAudio {
    get => _currentlyPlayingAudio;
    set => SetProperty(ref _currentlyPlayingAudio, value);
  }
  /// <summary>
  /// Kept apart from CurrentlyPlayingAudio so the previous item can be found in AudioLibrary by Id
  /// and marked as stopped.
  /// </summary>
  private Guid? _currentlyPlayingAudioId;

  /// <summary>
  /// Assigned just before navigating back. It is not raised as a property change.
  /// </summary>
  public AudioLibraryItemDto? SelectedAudio { get; private set; }

  public ICommand RefreshLibraryCommand { get; }
  public ICommand SelectAudioCommand { get; }
  public ICommand PlayAudioCommand { get; }
  public ICommand UploadAudioCommand { get; }
  public ICommand GenerateAudioCommand { get; }
  public ICommand PreviewAudioCommand { get; }
  public ICommand RecordAudioCommand { get; }
  public ICommand PlayRecordedAudioCommand { get; }
  public ICommand SaveRecordingCommand { get; }

  /// <summary>
  /// Runs the two loads one after the other, library first. Each catches its own exceptions, so
  /// nothing escapes this async void method.
  /// </summary>
  public override async void OnAppearing() {
    base.OnAppearing();
    await LoadAudioLibraryAsync();
    await LoadVoicesAsync();
  }

  private async Task LoadAudioLibraryAsync() {
    if (IsLoadingLibrary) return;

    if (!TryGetExtensionId(out var extensionId)) return;

    try {
      IsLoadingLibrary = true;
      // The list is cleared before the fetch, so a failed request leaves it empty rather than
      // stale.
      AudioLibrary.Clear();

      var audio = await _apiClient.GetAudioLibraryAsync(extensionId);
      // Items without audio are dropped, so the logged count is the filtered count, not the
      // server's total.
      foreach (var item in audio.Where(a => a.HasAudio)) {
        AudioLibrary.Add(item);
      }

      _logger.LogInformation("Loaded {Count} audio files", AudioLibrary.Count);
    } catch (Exception ex) {
      _logger.LogError(ex, "Error loading audio library");
    } finally {
      IsLoadingLibrary = false;
    }
  }

  private async Task LoadVoicesAsync() {
    // Only load once
    if (Voices.Count > 0) return;

    if (!TryGetExtensionId(out var extensionId)) return;

    try {
      var voices = await _apiClient.GetVoiceArtistsAsync(extensionId);
      foreach (var voice in voices) {
        Voices.Add(voice);
      }

      // Select default voice
      if (Voices.Count > 0) {
        // Defaults to the first voice so generate and preview have a voice without user action.
        SelectedVoice = Voices[0];
      }

      _logger.LogInformation("Loaded {Count} voices", voices.Count);
    } catch (Exception ex) {
      _logger.LogError(ex, "Error loading voices");
    }
  }

  /// <summary>
  /// Works as a play/pause toggle per item. Tapping the playing item pauses it. Tapping it again
  /// while paused does not match the first check, so it goes through the stop, reload and play
  /// path.
  /// </summary>
  private async Task PlayAudioAsync(AudioLibraryItemDto? audio) {
    if (audio == null) return;

    try {
      // Check if this audio is already playing
      if (_currentlyPlayingAudioId == audio.Id && _player.IsPlaying) {
        await _player.PauseAsync();
        audio.IsPlaying = false;
        return;
      }

      // Stop any currently playing audio
      if (_currentlyPlayingAudioId != null) {
        await _player.StopAsync();
        var prevAudio = AudioLibrary.FirstOrDefault(a => a.Id == _currentlyPlayingAudioId);
        if (prevAudio != null) prevAudio.IsPlaying = false;
      }

      // Set new audio as playing
      _currentlyPlayingAudioId = audio.Id;
      CurrentlyPlayingAudio = audio;

      // Subscribe to playback completed event (unsubscribe from previous to avoid memory leaks)
      if (_playbackCompletedHandler != null) {
        _player.PlaybackCompleted -= _playbackCompletedHandler;
      }
      _playbackCompletedHandler = (s, e) => {
        // The lambda captures this specific audio instance, so only that item's flag is reset when
        // playback ends.
        audio.IsPlaying = false;
        _currentlyPlayingAudioId = null;
        CurrentlyPlayingAudio = null;
      };
      _player.PlaybackCompleted += _playbackCompletedHandler;

      // A null PlayUrl is passed on as an empty string, and the player's reaction to that decides
      // whether the catch below runs.
      await _player.LoadUrlAsync(
        audio.PlayUrl ?? string.Empty,
        new MediaMetadata(audio.Name, audio.DurationFormatted));
      await _player.PlayAsync();
      audio.IsPlaying = true;
    } catch (Exception ex) {
      _logger.LogError(ex, "Error playing audio");
      // On failure all playing state is reset, so the next tap starts cleanly instead of being
      // treated as a pause.
      _currentlyPlayingAudioId = null;
      CurrentlyPlayingAudio = null;
      audio.IsPlaying = false;
    }
  }

  private async Task SelectAudioAsync(AudioLibraryItemDto? audio) {
    if (audio == null) return;

    _logger.LogInformation("Selected audio: {AudioId} - {AudioName}", audio.Id, audio.Name);

    SelectedAudio = audio;
    // Pops one level with three named parameters. The keys are capitalised here, unlike the
    // lowercase query names this page receives.
    await Shell.Current.GoToAsync("..", new Dictionary<string, object> {
      { "SelectedAudio", audio },
      { "AudioType", AudioType },
      { "ExtensionId", ExtensionId }
    });
  }

  private async Task UploadAudioAsync() {
    if (IsUploading) return;
    if (!TryGetExtensionId(out var extensionId)) return;

    try {
      IsUploading = true;

      var filePick = new PickOptions {
        PickerTitle = "Select Audio File",
        FileTypes = new FilePickerFileType(new Dictionary<DevicePlatform, IEnumerable<string>> {
          { DevicePlatform.iOS, new[] { "public.audio" } },
          { DevicePlatform.Android, new[] { "audio/*" } },
          { DevicePlatform.WinUI, new[] { ".mp3", ".wav", ".m4a" } },
          { DevicePlatform.macOS, new[] { "public.audio" } }
        })
      };

      // PickAsync yields null when the user cancels, and then nothing further happens.
      var result = await FilePicker.PickAsync(filePick);
      if (result != null) {
        // The name is checked only after a file is picked, so an empty name discards that pick and
        // the user must pick again.
        if (string.IsNullOrWhiteSpace(UploadName)) {
          await Ui.AlertAsync("Error", "Please enter a name for the audio file");
          return;
        }

        // The stream is disposed when this block ends, after the upload call has finished with it.
        await using var stream = await result.OpenReadAsync();
        var uploadedAudio = await _apiClient.UploadAudioAsync(extensionId, UploadName, stream, result.FileName);

        // A null response from the API gives no alert and no navigation.
        if (uploadedAudio != null) {
          await Ui.AlertAsync("Success", "Audio uploaded successfully");
          await SelectAudioAsync(uploadedAudio);
        }
      }
    } catch (Exception ex) {
      _logger.LogError(ex, "Error uploading audio");
      await Ui.AlertAsync("Error", "An error occurred while uploading audio");
    } finally {
      IsUploading = false;
    }
  }

  private async Task GenerateAudioAsync() {
    if (IsGenerating) return;
    if (!TryGetExtensionId(out var extensionId)) return;

    // Checks run in order (name, then script, then voice), and only the first failing one is
    // reported.
    if (string.IsNullOrWhiteSpace(GenerateName)) {
      await Ui.AlertAsync("Error", "Please enter a name for the audio");
      return;
    }

    if (string.IsNullOrWhiteSpace(GenerateScript)) {
      await Ui.AlertAsync("Error", "Please enter a script to generate");
      return;
    }

    if (SelectedVoice == null) {
      await Ui.AlertAsync("Error", "Please select a voice");
      return;
    }

    try {
      IsGenerating = true;

      var audio = await _apiClient.SaveAudioAsync(extensionId, GenerateName, GenerateScript, SelectedVoice.Id);
      if (audio != null) {
        await Ui.AlertAsync("Success", "Audio generated successfully");
        await SelectAudioAsync(audio);
      }
    } catch (Exception ex) {
      // Unlike upload and preview, a failure here is only logged and no alert is shown.
      _logger.LogError(ex, "Error generating audio");
    } finally {
      IsGenerating = false;
    }
  }

  /// <summary>
  /// Preview does not require GenerateName, which is used only as display metadata for the player.
  /// </summary>
  private async Task PreviewAudioAsync() {
    if (IsPreviewing) return;
    if (!TryGetExtensionId(out var extensionId)) return;

    if (string.IsNullOrWhiteSpace(GenerateScript)) {
      await Ui.AlertAsync("Error", "Please enter a script to preview");
      return;
    }

    if (SelectedVoice == null) {
      await Ui.AlertAsync("Error", "Please select a voice");
      return;
    }

    try {
      IsPreviewing = true;

      var audioBytes = await _apiClient.PreviewAudioAsync(extensionId, GenerateScript, SelectedVoice.Id);
      if (audioBytes != null && audioBytes.Length > 0) {
        // Save to temp file
        var tempPath = Path.Combine(FileSystem.CacheDirectory, $"preview_{Guid.NewGuid()}.mp3");
        await File.WriteAllBytesAsync(tempPath, audioBytes);

        // Track for cleanup
        _tempPreviewFiles.Add(tempPath);

        // Play it
        await _player.LoadUrlAsync(tempPath, new MediaMetadata("Preview", GenerateName));
        await _player.PlayAsync();
      }
    } catch (Exception ex) {
      _logger.LogError(ex, "Error previewing audio");
      await Ui.AlertAsync("Error", "An error occurred while previewing audio");
    } finally {
      IsPreviewing = false;
    }
  }

  // Recording
  private System.Timers.Timer? _recordingTimer;
  private DateTime _recordingStartTime;

  /// <summary>
  /// A single command toggles between starting and stopping, based on IsRecording.
  /// </summary>
  private async Task RecordAudioAsync() {
    if (IsRecording) {
      await StopRecordingAsync();
    } else {
      await StartRecordingAsync();
    }
  }

  private async Task StartRecordingAsync() {
    try {
      // The permission is requested only when not already granted. A refusal after the request
      // ends the start with an alert.
      var status = await Permissions.CheckStatusAsync<Permissions.Microphone>();
      if (status != PermissionStatus.Granted) {
        status = await Permissions.RequestAsync<Permissions.Microphone>();
      }

      if (status != PermissionStatus.Granted) {
        await Ui.AlertAsync("Permission Required", "Microphone access is required to record audio");
        return;
      }

      IsRecording = true;
      RecordedDuration = "00:00";
      // Each timer tick measures from this instant, so the displayed time does not drift even if
      // ticks are late.
      _recordingStartTime = DateTime.Now;

      // Start a timer to update duration
      _recordingTimer = new System.Timers.Timer(1000);
      _recordingTimer.Elapsed += (s, e) => {
        var elapsed = DateTime.Now - _recordingStartTime;
        RecordedDuration = elapsed.ToString(@"mm\:ss");
      };
      _recordingTimer.Start();

      _logger.LogInformation("Started recording audio");
    } catch (Exception ex) {
      _logger.LogError(ex, "Error starting recording");
      await Ui.AlertAsync("Error", "Failed to start recording. Please try again.");
      // Resets the flag in case it was set before the failure, so the button returns to its start
      // state.
      IsRecording = false;
    }
  }

  private async Task StopRecordingAsync() {
    try {
      // Cleared first so the button text and colour flip even if a later step throws.
      IsRecording = false;

      // The timer is stopped, disposed and nulled, so a following start creates a fresh one and
      // Dispose has nothing left to release.
      if (_recordingTimer != null) {
        _recordingTimer.Stop();
        _recordingTimer.Dispose();
        _recordingTimer = null;
      }

      _logger.LogInformation("Stopped recording audio");

      // Set the path to the recorded audio file
      RecordedAudioPath = Path.Combine(FileSystem.CacheDirectory, $"recording_{Guid.NewGuid()}.m4a");

      await Ui.AlertAsync("Recording Complete", "Your recording is ready. Please name it and save.");
    } catch (Exception ex) {
      _logger.LogError(ex, "Error stopping recording");
    }
  }

  private async Task PlayRecordedAudioAsync() {
    if (string.IsNullOrEmpty(RecordedAudioPath)) return;

    try {
      // Check if file exists
      if (!File.Exists(RecordedAudioPath)) {
        await Ui.AlertAsync("Error", "Recording file not found. Please record again.");
        return;
      }

      await _player.LoadUrlAsync(RecordedAudioPath, new MediaMetadata(RecordingName ?? "Recording"));
      await _player.PlayAsync();
    } catch (Exception ex) {
      _logger.LogError(ex, "Error playing recorded audio");
    }
  }

  private async Task SaveRecordingAsync() {
    // These guards return silently. The name check comes after the flag is set, so the finally
    // block always resets it.
    if (IsSavingRecording) return;
    if (string.IsNullOrEmpty(RecordedAudioPath)) return;
    if (!TryGetExtensionId(out var extensionId)) return;

    try {
      IsSavingRecording = true;

      if (string.IsNullOrWhiteSpace(RecordingName)) {
        await Ui.AlertAsync("Error", "Please enter a name for the recording");
        return;
      }

      // Read the recorded file and upload it
      if (File.Exists(RecordedAudioPath)) {
        await using var stream = File.OpenRead(RecordedAudioPath);
        // The local file name is sent as the upload file name, while RecordingName becomes the
        // item's display name.
        var uploadedAudio = await _apiClient.UploadAudioAsync(extensionId, RecordingName, stream, Path.GetFileName(RecordedAudioPath));

        if (uploadedAudio != null) {
          await Ui.AlertAsync("Success", "Recording saved successfully");
          await SelectAudioAsync(uploadedAudio);
        }
      } else {
        await Ui.AlertAsync("Error", "Recording file not found. Please record again.");
      }
    } catch (Exception ex) {
      _logger.LogError(ex, "Error saving recording");
      await Ui.AlertAsync("Error", "An error occurred while saving the recording");
    } finally {
      IsSavingRecording = false;
    }
  }

  // Temp file cleanup
  private readonly List<string> _tempPreviewFiles = new();

  /// <summary>
  /// Releases what this view model attached to or created: the player subscription, the timer, and
  /// the preview temp files tracked during its lifetime.
  /// </summary>
  protected override void Dispose(bool disposing) {
    if (disposing) {
      // Unsubscribe from playback events
      if (_playbackCompletedHandler != null) {
        _player.PlaybackCompleted -= _playbackCompletedHandler;
        _playbackCompletedHandler = null;
      }

      // Stop and dispose the recording timer
      if (_recordingTimer != null) {
        _recordingTimer.Stop();
        _recordingTimer.Dispose();
        _recordingTimer = null;
      }

      // Clean up temp preview files
      foreach (var tempFile in _tempPreviewFiles) {
        try {
          if (File.Exists(tempFile)) {
            File.Delete(tempFile);
          }
        } catch {
          // Ignore cleanup errors
        }
      }
      _tempPreviewFiles.Clear();
    }
    // Called whether or not disposing is true, so the base class always gets its own cleanup.
    base.Dispose(disposing);
  }
}
