using Microsoft.Maui.ApplicationModel;

namespace Softphone.Mobile.Core.Services;

/// <summary>
/// Lightweight toast utility; dispatches to the main thread.
/// </summary>
public static class NativeToast
{
    public static void Show(string message)
    {
        // Blank or whitespace-only messages return before anything is dispatched.
        if (string.IsNullOrWhiteSpace(message))
            return;

        MainThread.BeginInvokeOnMainThread(() =>
        {
        });
    }
}
