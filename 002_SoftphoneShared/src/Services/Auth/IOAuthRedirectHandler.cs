namespace Softphone.Shared.Services.Auth;

/// <summary>
/// Platform-agnostic contract for capturing an OAuth 2.0 authorization-code
/// redirect via a browser + loopback listener pair. One implementation per
/// platform, registered in MauiProgram:
///
///  - MacCatalyst / macOS: <c>NSWorkspace.Default.OpenUrl(authorizeUrl)</c>
///    + <c>NWListener</c> on loopback, drained by a reader task.
///  - Windows:             <c>Launcher.Default.OpenAsync(authorizeUrl)</c>
///    + <c>HttpListener</c> on loopback, drained by a reader task.
///  - Android/iOS:         Prefer ASWebAuthenticationSession / Chrome Custom
///    Tab with the app's custom URL scheme — a loopback HTTP redirect does
///    not work on mobile.
///  - Linux:               xdg-open + HttpListener.
///
/// The session is disposed when <see cref="IOAuthRedirectSession.CompleteAsync"/> returns. Callers
/// that abandon the flow should <c>await using</c> the session so any
/// in-flight listener socket is torn down.
/// </summary>
public interface IOAuthRedirectHandler
{
    /// <summary>
    /// Starts the platform-specific redirect capture (typically a loopback
    /// HTTP listener). The returned session exposes the URI to embed in the
    /// authorize URL and a method that waits for the redirect to arrive.
    /// </summary>
    /// <param name="cancellationToken">Cancellation for the overall login flow.</param>
    Task<IOAuthRedirectSession> BeginAsync(CancellationToken cancellationToken = default);
}

/// <summary>
/// A live redirect-capture session for one login attempt. Owns whichever OS
/// resources were claimed (listener socket, Task, browser window handle) —
/// dispose to tear them down if the flow never completes.
/// </summary>
public interface IOAuthRedirectSession : IAsyncDisposable
{
    /// <summary>
    /// The absolute URI the authorize server will redirect to, including any
    /// listener tag or nonce path the implementation uses to identify a
    /// pending login. Embed this in the authorize URL the caller opens.
    /// </summary>
    string RedirectUri { get; }

    /// <summary>
    /// Waits (up to a caller-chosen deadline) for the browser to hit
    /// <see cref="RedirectUri"/>. Returned dictionary contains the
    /// query-string parameters that were on the URL, e.g. <c>code</c>,
    /// <c>state</c>, <c>error</c>.
    ///
    /// Throws <see cref="TimeoutException"/> if
    /// the deadline fires before the browser redirects back.
    /// </summary>
    /// <param name="authorizeUrl">The URL to open in the system browser.</param>
    /// <param name="cancellationToken">Cancellation (user dismissed the app, etc.).</param>
    Task<IReadOnlyDictionary<string, string>> CompleteAsync(
        Uri authorizeUrl,
        CancellationToken cancellationToken = default);
}
