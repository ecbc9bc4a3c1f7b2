namespace Softphone.Shared.Services.Interfaces;

/// <summary>
/// Ensures microphone access before the SIP engine opens the capture device.
/// </summary>
public interface IMicrophonePermissionService
{
    /// <returns>True when capture is authorized, false when denied or unavailable.</returns>
    Task<bool> EnsureGrantedAsync();
}
