/*
 * Opens a URL in a browser using a launch mode the caller chooses.
 */
namespace Softphone.Shared.Services.Interfaces;

public interface IBrowserService
{
    Task OpenAsync(string url, BrowserLaunchMode launchMode);
}
