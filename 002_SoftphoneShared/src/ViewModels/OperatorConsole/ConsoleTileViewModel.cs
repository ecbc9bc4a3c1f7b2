using CommunityToolkit.Mvvm.ComponentModel;
using DataModels.ApiModels.OperatorConsole;
using Softphone.Shared.Services.OperatorConsole;

namespace Softphone.Shared.ViewModels.OperatorConsole;

/// <summary>
/// One extension's tile on the console board: its lamp, status and current call.
/// </summary>
public partial class ConsoleTileViewModel : ObservableObject
{
    [ObservableProperty]
    private string _displayName = string.Empty;

    [ObservableProperty]
    private string _extensionNumber = string.Empty;

    [ObservableProperty]
    private ConsoleLamp _lamp = ConsoleLamp.Unknown;

    [ObservableProperty]
    private string _statusLabel = string.Empty;

    [ObservableProperty]
    private bool _hasCall;

    [ObservableProperty]
    private string _peerLabel = string.Empty;

    [ObservableProperty]
    private string _duration = string.Empty;

    [ObservableProperty]
    private bool _isEditing;

    [ObservableProperty]
    private bool _supportsWhisperOrBarge;

    public ConsoleTileViewModel(ConsoleExtensionState state)
    {
        Id = state.Id;
        Update(state);
    }

    public Guid Id { get; }

    /// <summary>The phone-system id of the call on this extension, if any.</summary>
    public Guid? SystemCallId { get; private set; }

    private DateTime? _callSince;

    /// <summary>Takes the extension's newest state.</summary>
    public void Update(ConsoleExtensionState state)
    {
        DisplayName = state.DisplayName;
        ExtensionNumber = state.ExtensionNumber;
        Lamp = ConsoleLampState.For(state);
        StatusLabel = ConsoleLampState.Label(state);
        HasCall = ConsoleLampState.HasActionableCall(state);

        var call = state.CurrentCall;
        SystemCallId = call?.SystemCallId;
        PeerLabel = call is null ? string.Empty : call.PeerName ?? call.PeerNumber ?? string.Empty;
        // Whisper and barge need someone to talk to: a call that is answered.
        SupportsWhisperOrBarge = call is not null && state.CallStatus == "Connected";
        _callSince = call?.AnsweredAt ?? call?.StartedAt;
        Tick(DateTime.UtcNow);
    }

    /// <summary>Moves the call timer on.</summary>
    public void Tick(DateTime utcNow)
    {
        if (_callSince is not { } since)
        {
            Duration = string.Empty;
            return;
        }
        var elapsed = utcNow - DateTime.SpecifyKind(since, DateTimeKind.Utc);
        if (elapsed < TimeSpan.Zero)
        {
            elapsed = TimeSpan.Zero;
        }
        Duration = elapsed.TotalHours >= 1 ? elapsed.ToString(@"h\:mm\:ss") : elapsed.ToString(@"m\:ss");
    }
}
