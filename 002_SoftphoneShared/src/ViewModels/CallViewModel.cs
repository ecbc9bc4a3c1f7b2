/*
 * Holds one call's id, number and direction, fixed at construction, plus name, account, state,
 * mute and hold, which change through the setter methods and raise change notifications for the
 * call screens.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using DataModels.ApiModels.SoftPhone;

namespace Softphone.Shared.ViewModels;

/// <summary>One call as the call screens show it; the call lifecycle service keeps it up to date.</summary>
public partial class CallViewModel : ObservableObject
{
    public string CallId { get; }
    public string Number { get; }
    public CallDirection Direction { get; }

    [ObservableProperty]
    private string? _displayName;

    [ObservableProperty]
    private string? _accountName;

    [ObservableProperty]
    private CallState _callState;

    [ObservableProperty]
    private bool _isMuted;

    [ObservableProperty]
    private bool _isOnHold;

    public bool IsIncoming => Direction == CallDirection.Inbound;

    public CallViewModel(string callId, string number, CallDirection direction, string? remoteDisplayName = null, string? accountName = null)
    {
        CallId = callId;
        Number = number;
        Direction = direction;
        _displayName = remoteDisplayName;
        _accountName = accountName;
        // Inbound calls start Ringing and outbound ones Initiating; the constructor writes the
        // fields directly, so no change notification fires here.
        _callState = direction == CallDirection.Inbound ? CallState.Ringing : CallState.Initiating;
    }

    /// <summary>
    /// The generated setter compares values, so an unchanged state raises no notification.
    /// </summary>
    public void UpdateState(CallState state) => CallState = state;

    public void SetDisplayName(string? displayName) => DisplayName = displayName;

    public void SetAccountName(string? accountName) => AccountName = accountName;

    public void SetMuted(bool muted) => IsMuted = muted;

    public void SetOnHold(bool onHold) => IsOnHold = onHold;
}
