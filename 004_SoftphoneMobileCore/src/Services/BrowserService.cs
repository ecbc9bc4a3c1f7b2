using Microsoft.Maui.ApplicationModel;
using Softphone.Shared.Services.Interfaces;
using BrowserLaunchMode = Softphone.Shared.Services.Interfaces.BrowserLaunchMode;

namespace Softphone.Mobile.Core.Services;

/// <summary>
/// Implementation of IBrowserService that wraps MAUI's Browser API.
/// </summary>
public class BrowserService : IBrowserService
{
    /// <inheritdoc/>
    public async Task OpenAsync(string url, BrowserLaunchMode launchMode)
    {
        // Any launch mode not listed here maps to SystemPreferred.
        var mauiLaunchMode = launchMode switch
        {
            BrowserLaunchMode.System => Microsoft.Maui.ApplicationModel.BrowserLaunchMode.External,
            BrowserLaunchMode.SystemPreferred => Microsoft.Maui.ApplicationModel.BrowserLaunchMode.SystemPreferred,
            _ => Microsoft.Maui.ApplicationModel.BrowserLaunchMode.SystemPreferred
        };

        // The boolean that Browser.OpenAsync returns is discarded, so callers cannot tell whether
        // the page opened.
        await Browser.OpenAsync(url, mauiLaunchMode);
    }
}
