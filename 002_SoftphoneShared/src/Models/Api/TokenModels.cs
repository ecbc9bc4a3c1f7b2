/*
 * Token state held per extension, and the event payloads raised when that state changes or a
 * refresh fails; each payload sets its values once in the constructor.
 */
namespace Softphone.Shared.Models.Api;

/// <summary>The tokens and identity an extension holds after signing in to the API.</summary>
public class TokenContext
{
    public Guid ExtensionId { get; set; }
    public string AccessToken { get; set; } = string.Empty;
    public string? RefreshToken { get; set; }
    public DateTime ExpiresAt { get; set; }
    public Guid? PhoneSystemId { get; set; }
}

public class TokenContextChangedEventArgs : EventArgs
{
    public Guid ExtensionId { get; }
    /// <summary>
    /// False tells listeners the extension no longer holds usable tokens.
    /// </summary>
    public bool IsAuthenticated { get; }

    public TokenContextChangedEventArgs(Guid extensionId, bool isAuthenticated)
    {
        ExtensionId = extensionId;
        IsAuthenticated = isAuthenticated;
    }
}

public class TokenRefreshFailedEventArgs : EventArgs
{
    public Guid ExtensionId { get; }
    /// <summary>
    /// May be null when the failure carried no message.
    /// </summary>
    public string? Error { get; }

    public TokenRefreshFailedEventArgs(Guid extensionId, string? error)
    {
        ExtensionId = extensionId;
        Error = error;
    }
}
