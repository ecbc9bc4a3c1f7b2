/*
 * Runs a browser-based OAuth sign-in through MAUI's WebAuthenticator and returns the redirect's
 * parameters. BeginAsync only creates a session. The session exposes a fixed custom-scheme
 * redirect URI, and in CompleteAsync it opens the authorize URL and waits for that URI to be
 * reached. User cancellation becomes OperationCanceledException; other failures are logged and
 * rethrown as AuthenticationException.
 */
using Microsoft.Extensions.Logging;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Authentication;
using Foundation;
using System.Security.Authentication;
using Softphone.Shared.Services.Auth;

namespace Softphone.Desktop.Platforms.MacCatalyst.Services;

/// <summary>
/// <see cref="IOAuthRedirectHandler"/> backed by <see cref="WebAuthenticator"/>
/// (macOS native: ASWebAuthenticationSession).
///
/// <see cref="WebAuthenticator.AuthenticateAsync"/> must be invoked on the main
/// thread, so the platform call is contained in a single
/// <c>MainThread.InvokeOnMainThreadAsync&lt;WebAuthenticatorResult&gt;</c>.
/// </summary>
public sealed class WebAuthenticatorOAuthRedirectHandler : IOAuthRedirectHandler
{
    private readonly ILogger<WebAuthenticatorOAuthRedirectHandler>? _logger;

    public WebAuthenticatorOAuthRedirectHandler(
        ILogger<WebAuthenticatorOAuthRedirectHandler>? logger = null)
    {
        _logger = logger;
    }

    public Task<IOAuthRedirectSession> BeginAsync(CancellationToken cancellationToken = default)
    {
        // No platform interaction until the authorize URL arrives via
        // CompleteAsync.
        return Task.FromResult<IOAuthRedirectSession>(new WebAuthenticatorSession(_logger));
    }

    private sealed class WebAuthenticatorSession : IOAuthRedirectSession
    {
        private readonly ILogger? _logger;

        public WebAuthenticatorSession(ILogger? logger)
        {
            _logger = logger;
        }

        public string RedirectUri
        {
            // Serves both as the redirect callers put in the authorize request and as the callback
            // WebAuthenticator waits for, so the two always agree.
            get { return "beacon://oauth/callback"; }
        }

        public async Task<IReadOnlyDictionary<string, string>> CompleteAsync(
            Uri authorizeUrl,
            CancellationToken cancellationToken = default)
        {
            try
            {
                // Setting PrefersEphemeralWebBrowserSession to false lets the sign-in page share
                // the system browser's cookies, so an existing login can be reused.
                // ConfigureAwait(false) is fine because the dictionary copy needs no main thread.
                var result = await MainThread.InvokeOnMainThreadAsync(
                    () => WebAuthenticator.Default.AuthenticateAsync(
                        new WebAuthenticatorOptions
                        {
                            Url = authorizeUrl,
                            CallbackUrl = new Uri(RedirectUri),
                            PrefersEphemeralWebBrowserSession = false,
                        }))
                    .ConfigureAwait(false);

                // Properties holds the query and fragment values of the
                // final redirect; they are passed through verbatim.
                return new Dictionary<string, string>(result.Properties, StringComparer.Ordinal);
            }
            catch (TaskCanceledException ex)
            {
                // WebAuthenticator reports a dismissed sign-in window as TaskCanceledException. It
                // is caught ahead of the general handler, so it is not logged as a failure, and is
                // rethrown as a plain OperationCanceledException carrying the caller's token.
                throw new OperationCanceledException(
                    "Sign-in was cancelled.", ex, cancellationToken);
            }
            catch (Exception ex)
            {
                _logger?.LogWarning(ex, "WebAuthenticator sign-in failed.");
                Console.Error.WriteLine($"[oauth] WebAuthenticator failed: {ex}");
                // NSErrorException wraps the native NSError. Its domain, code and description go
                // to stderr for diagnosis before the failure is wrapped in
                // AuthenticationException.
                if (ex is NSErrorException nsEx && nsEx.Error != null)
                {
                    Console.Error.WriteLine(
                        $"[oauth] NSError domain={nsEx.Error.Domain} code={nsEx.Error.Code} "
                        + $"description={nsEx.Error.LocalizedDescription}");
                }

                throw new AuthenticationException("Sign-in could not be completed.", ex);
            }
        }

        public ValueTask DisposeAsync()
        {
            // No native object is retained past CompleteAsync's return.
            return ValueTask.CompletedTask;
        }
    }
}
