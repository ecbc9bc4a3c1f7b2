namespace Softphone.Desktop.Services.Interfaces;

/// <summary>
/// Service for requesting window attention (dock bounce on macOS).
/// Activates the application and brings it to the foreground.
/// </summary>
public interface IWindowAttentionService
{
    /// <summary>
    /// Requests attention by activating the window and bouncing the dock icon.
    /// </summary>
    void RequestAttention();

    /// <summary>
    /// Cancels any ongoing attention request.
    /// </summary>
    void CancelAttention();
}
