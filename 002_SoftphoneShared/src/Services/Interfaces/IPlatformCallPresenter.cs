namespace Softphone.Shared.Services.Interfaces;

/// <summary>
/// Optional host UI for active calls (e.g. Android foreground service notification).
/// Implemented per platform.
/// </summary>
public interface IPlatformCallPresenter
{
    /// <summary>
    /// Starts host UI for a call; the call id links it to the later answer and stop calls.
    /// </summary>
    Task StartCallSessionAsync(string callId, string contactName, string contactNumber, bool isIncoming);
    Task OnCallAnsweredAsync(string callId, string contactName, string contactNumber, bool isIncoming);
    Task StopCallSessionAsync(string callId);
}
