using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;

namespace Softphone.Mobile.Core.Helpers;

/// <summary>
/// Alerts shown from view models, which have no page of their own: the alert goes to the first
/// window's page, on the main thread. Without a window nothing is shown (and a question answers
/// false).
/// </summary>
public static class Ui
{
    public static Task AlertAsync(string title, string message) => AlertAsync(title, message, "OK");

    public static Task AlertAsync(string title, string message, string cancel)
    {
        var page = CurrentPage();
        if (page is null)
            return Task.CompletedTask;

        return MainThread.InvokeOnMainThreadAsync(() => page.DisplayAlertAsync(title, message, cancel));
    }

    /// <summary>
    /// Asks a question; true when the user taps <paramref name="accept"/>.
    /// </summary>
    public static Task<bool> AlertAsync(string title, string message, string accept, string cancel)
    {
        var page = CurrentPage();
        if (page is null)
            return Task.FromResult(false);

        return MainThread.InvokeOnMainThreadAsync(() => page.DisplayAlertAsync(title, message, accept, cancel));
    }

    private static Page? CurrentPage() => Application.Current?.Windows.FirstOrDefault()?.Page;
}
