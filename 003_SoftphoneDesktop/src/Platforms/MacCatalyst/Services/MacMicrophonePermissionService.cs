using AVFoundation;
using Microsoft.Extensions.Logging;
using Microsoft.Maui.ApplicationModel;
using Softphone.Shared.Services.Interfaces;
using UIKit;

namespace Softphone.Desktop.Platforms.MacCatalyst.Services;

/// <summary>
/// Mac Catalyst-specific microphone permission service.
///
/// Reads the AVCaptureDevice audio authorization status and, when it is not yet
/// determined, asks for access via AVCaptureDevice.RequestAccessForMediaType(Audio).
/// For users whose permission was previously denied (or restricted), shows an
/// in-app dialog offering to open System Settings.
/// </summary>
public sealed class MacMicrophonePermissionService : IMicrophonePermissionService
{
    private readonly ILogger<MacMicrophonePermissionService>? _logger;

    public MacMicrophonePermissionService(ILogger<MacMicrophonePermissionService>? logger = null)
    {
        _logger = logger;
    }

    /// <inheritdoc />
    public async Task<bool> EnsureGrantedAsync()
    {
        // The status is read on every call rather than cached, so a change made in System Settings
        // takes effect on the next check.
        var status = AVCaptureDevice.GetAuthorizationStatus(AVAuthorizationMediaType.Audio);
        _logger?.LogInformation("[MicPerm] AVCaptureDevice audio authorization status: {Status}", status);

        switch (status)
        {
            case AVAuthorizationStatus.Authorized:
                return true;

            // Only this state triggers the system prompt; macOS shows it at most once per app, and
            // later answers appear as Authorized or Denied.
            case AVAuthorizationStatus.NotDetermined:
                var granted = await RequestAccessAsync();
                _logger?.LogInformation("[MicPerm] User responded to system prompt: granted={Granted}", granted);
                return granted;

            // Denied / Restricted — re-prompting will silently fail. Instead, offer to open
            // System Settings → Privacy & Security → Microphone so the user can
            // toggle it back on.
            case AVAuthorizationStatus.Denied:
            case AVAuthorizationStatus.Restricted:
                _logger?.LogWarning(
                    "[MicPerm] Microphone permission permanently denied (status={Status}); prompting user to open System Settings",
                    status);
                await ShowSystemSettingsDialogAsync();
                return false;

            // Any status added in the future is treated as not granted, so callers never proceed
            // without a known grant.
            default:
                _logger?.LogWarning("[MicPerm] Unknown AVAuthorizationStatus value: {Status}", status);
                return false;
        }
    }

    private static Task<bool> RequestAccessAsync()
    {
        // RunContinuationsAsynchronously stops the awaiting code from running inline on the
        // framework callback thread.
        var tcs = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
        // TrySetResult, not SetResult, so a second callback cannot throw on a task that is already
        // completed.
        AVCaptureDevice.RequestAccessForMediaType(AVAuthorizationMediaType.Audio, granted => tcs.TrySetResult(granted));
        return tcs.Task;
    }

    /// <summary>
    /// Shows an in-app dialog explaining that the microphone permission was denied,
    /// with a button to open System Settings directly to Privacy &amp; Security →
    /// Microphone where the user can re-enable it.
    /// </summary>
    private async Task ShowSystemSettingsDialogAsync()
    {
        try
        {
            await MainThread.InvokeOnMainThreadAsync(async () =>
            {
                // The first window's page is used; when no window or page exists yet, the dialog
                // is skipped and the caller still gets false.
                var page = Microsoft.Maui.Controls.Application.Current?.Windows.FirstOrDefault()?.Page;
                if (page is null)
                {
                    _logger?.LogWarning("[MicPerm] No active page to show permission-denied dialog");
                    return;
                }

                // True means the first button, "Open System Settings", was chosen; Cancel or
                // dismissal does nothing further.
                var openSettings = await page.DisplayAlert(
                    "Microphone Access Required",
                    "Beacon Softphone needs access to your microphone to make and receive calls.\n\n" +
                    "Please enable microphone access in System Settings → Privacy & Security → Microphone.",
                    "Open System Settings",
                    "Cancel");

                if (openSettings)
                {
                    OpenSystemSettings();
                }
            });
        }
        catch (Exception ex)
        {
            _logger?.LogWarning(ex, "[MicPerm] Failed to show System Settings dialog");
        }
    }

    /// <summary>
    /// Opens macOS System Settings → Privacy &amp; Security → Microphone via the
    /// x-apple.systempreferences URL scheme.
    /// </summary>
    private void OpenSystemSettings()
    {
        try
        {
            var url = new Foundation.NSUrl("x-apple.systempreferences:com.apple.preference.security?Privacy_Microphone");
            // The success callback only logs, so a pane that fails to open gives the user no
            // visible feedback.
            UIApplication.SharedApplication.OpenUrl(url, new UIApplicationOpenUrlOptions(), success =>
            {
                if (!success)
                {
                    _logger?.LogWarning("[MicPerm] OpenUrl returned false for Microphone privacy pane");
                }
            });
        }
        catch (Exception ex)
        {
            _logger?.LogWarning(ex, "[MicPerm] Failed to open System Settings");
        }
    }
}
