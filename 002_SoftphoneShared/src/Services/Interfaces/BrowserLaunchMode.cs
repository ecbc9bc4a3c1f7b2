namespace Softphone.Shared.Services.Interfaces;

/// <summary>
/// How a URL is opened in a browser.
/// </summary>
public enum BrowserLaunchMode
{
    /// <summary>
    /// SystemPreferred is 0 and is the default launch mode.
    /// </summary>
    SystemPreferred = 0,
    External = 1,

    /// <summary>
    /// The system's browser (the mobile BrowserService opens it as MAUI's External).
    /// </summary>
    System = 2
}
