using Softphone.Shared.Models;

namespace Softphone.Shared.Services.Auth;

/// <summary>
/// Top-level entry point for the OAuth sign-in flow that gates the whole
/// SoftPhone app. Persists the resulting tokens and exposes current-user
/// state so the UI can show a sign-in screen on cold start.
///
/// Single-user-per-device assumption: signing in replaces whatever was
/// previously stored; switching accounts requires an explicit sign-out.
/// </summary>
public interface IUserAuthService
{
    /// <summary>Currently signed-in user, or null if nobody is signed in.</summary>
    SignedInUser? CurrentUser { get; }

    /// <summary>True when an access token is held in memory.</summary>
    bool IsSignedIn { get; }

    /// <summary>
    /// True if the tokens live only in this app session (secure storage
    /// was unavailable). The UI surfaces a warning banner when this is set
    /// so the user knows they'll need to sign in again after relaunch.
    /// </summary>
    bool IsSessionMemoryOnly { get; }

    /// <summary>
    /// Raised when the sign-in state changes — either a fresh sign-in
    /// completed, sign-out finished, or a background refresh rotated the
    /// access token. Subscribers (MainPage, profile bar) re-render.
    /// </summary>
    event EventHandler AuthStateChanged;

    /// <summary>
    /// Runs the sign-in flow and waits for it to complete. On success,
    /// updates <see cref="CurrentUser"/>.
    /// </summary>
    /// <param name="cancellationToken">
    /// Caller-held token so the login screen can offer a visible
    /// "Cancel" button.
    /// </param>
    Task SignInAsync(CancellationToken cancellationToken = default);

    /// <summary>
    /// Clears stored tokens and in-memory state. Safe to call when nobody
    /// is signed in (no-op). The UI re-renders into the login path on the
    /// next tick via <see cref="AuthStateChanged"/>.
    /// </summary>
    /// <param name="cancellationToken">Cancellation</param>
    Task SignOutAsync(CancellationToken cancellationToken = default);

    /// <summary>
    /// Tries to load persisted tokens on cold start. Returns <c>true</c> when
    /// a valid session exists and the profile was refreshed; <c>false</c>
    /// when nothing is signed in or refresh failed (caller should render
    /// the login path).
    /// </summary>
    Task<bool> TryRestoreAsync(CancellationToken cancellationToken = default);

    /// <summary>
    /// Returns the current <c>access_token</c> for a Beacon API request, or
    /// <c>null</c> when none is available.
    /// </summary>
    /// <param name="cancellationToken">Cancellation</param>
    Task<string?> GetAccessTokenAsync(CancellationToken cancellationToken = default);

    /// <summary>
    /// Force a refresh — the caller has already seen a 401 from upstream and
    /// wants a fresh access token. Returns the new access token, or null if
    /// refresh failed.
    /// </summary>
    /// <param name="rejectedToken">The access token the server rejected.</param>
    /// <param name="cancellationToken">Cancellation</param>
    Task<string?> RefreshAccessTokenAsync(string rejectedToken, CancellationToken cancellationToken = default);
}
