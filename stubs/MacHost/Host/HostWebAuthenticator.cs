// Stands in for the Mac's web authentication session behind MAUI's WebAuthenticator: the sign-in
// page is "opened" by printing its URL, and the session ends when the browser is sent to the
// callback URL, which here reaches the app like any link (a line on standard input, handed to the
// app delegate's OpenUrl).
using Microsoft.Maui.Authentication;

namespace Stubs.MacHost;

internal sealed class HostWebAuthenticator : IWebAuthenticator
{
    private TaskCompletionSource<WebAuthenticatorResult>? _pending;
    private Uri? _callback;

    public static HostWebAuthenticator Instance { get; } = new();

    public Task<WebAuthenticatorResult> AuthenticateAsync(WebAuthenticatorOptions webAuthenticatorOptions)
    {
        return AuthenticateAsync(webAuthenticatorOptions, CancellationToken.None);
    }

    public Task<WebAuthenticatorResult> AuthenticateAsync(WebAuthenticatorOptions webAuthenticatorOptions, CancellationToken cancellationToken)
    {
        // A new sign-in replaces one still open, which is cancelled.
        _pending?.TrySetCanceled();
        _pending = new TaskCompletionSource<WebAuthenticatorResult>(TaskCreationOptions.RunContinuationsAsynchronously);
        _callback = webAuthenticatorOptions.CallbackUrl;
        cancellationToken.Register(() => _pending?.TrySetCanceled());
        Console.WriteLine($"[MacHost] sign in at: {webAuthenticatorOptions.Url}");
        Console.WriteLine($"[MacHost] waiting for the callback: {_callback}");
        return _pending.Task;
    }

    /// <summary>
    /// True when the URL is the callback of the open sign-in, which then completes with the URL's
    /// query and fragment values.
    /// </summary>
    public bool TryComplete(string url)
    {
        if (_pending == null || _callback == null || !url.StartsWith(_callback.GetLeftPart(UriPartial.Path), StringComparison.OrdinalIgnoreCase))
            return false;
        var pending = _pending;
        _pending = null;
        return pending.TrySetResult(new WebAuthenticatorResult(new Uri(url)));
    }
}
