using Softphone.Shared.Models.Api;

namespace Softphone.Shared.Services.Interfaces;

/// <summary>
/// Token manager interface, focused on extension authentication.
/// </summary>
public interface ITokenManager
{
    /// <summary>
    /// Authenticates an extension using AuthName/password/domain from SIP account.
    /// The obtained access token and refresh token are stored for the extension.
    /// </summary>
    /// <param name="extensionId">The SIP account ID (extension ID)</param>
    /// <param name="authName">Auth name (username) from SIP account</param>
    /// <param name="domain">API domain (e.g., "app.example.com")</param>
    /// <param name="password">Password of the SIP account</param>
    /// <returns>True if authentication successful</returns>
    Task<bool> AuthenticateExtensionAsync(Guid extensionId, string authName, string domain, string password, CancellationToken cancellationToken = default);

    /// <summary>
    /// Gets a valid extension access token, automatically refreshing if needed.
    /// </summary>
    /// <param name="extensionId">The SIP account ID (extension ID)</param>
    /// <returns>Valid access token or null if not authenticated</returns>
    Task<string?> GetExtensionTokenAsync(Guid extensionId, CancellationToken cancellationToken = default);

    /// <summary>
    /// Checks if an extension is authenticated.
    /// </summary>
    /// <param name="extensionId">The SIP account ID (extension ID)</param>
    /// <returns>True if authenticated</returns>
    Task<bool> IsExtensionAuthenticatedAsync(Guid extensionId);

    /// <summary>
    /// Logs out an extension and clears stored token.
    /// </summary>
    /// <param name="extensionId">The SIP account ID (extension ID)</param>
    Task LogoutExtensionAsync(Guid extensionId, CancellationToken cancellationToken = default);

    /// <summary>
    /// Invalidates cached token for an extension.
    /// </summary>
    /// <param name="extensionId">The SIP account ID (extension ID)</param>
    void InvalidateExtensionTokenCache(Guid extensionId);

    /// <summary>
    /// Re-authenticates an extension using stored SIP account credentials.
    /// </summary>
    /// <param name="extensionId">The SIP account ID (extension ID)</param>
    /// <returns>True if re-authentication successful</returns>
    Task<bool> ReauthenticateExtensionAsync(Guid extensionId, CancellationToken cancellationToken = default);

    /// <summary>
    /// Sets the SIP account service for credential lookup.
    /// </summary>
    /// <param name="sipAccountService">The SIP account service instance</param>
    void SetSipAccountService(ISipAccountService sipAccountService);

    /// <summary>
    /// Gets extension context asynchronously.
    /// </summary>
    /// <param name="extensionId">The SIP account ID (extension ID)</param>
    /// <returns>Extension token context or null if not found</returns>
    Task<TokenContext?> GetExtensionContextAsync(Guid extensionId);

    /// <summary>
    /// Gets all authenticated extension IDs.
    /// </summary>
    /// <returns>List of extension IDs</returns>
    Task<List<Guid>> GetAuthenticatedExtensionsAsync();

    /// <summary>
    /// Gets the default extension ID.
    /// </summary>
    /// <returns>Default extension ID or null</returns>
    Task<Guid?> GetDefaultExtensionIdAsync();

    /// <summary>
    /// Sets the default extension.
    /// </summary>
    /// <param name="extensionId">The extension ID to set as default</param>
    Task SetDefaultExtensionAsync(Guid extensionId);

    /// <summary>
    /// Logs out all extensions and clears all tokens.
    /// </summary>
    Task LogoutAllExtensionsAsync(CancellationToken cancellationToken = default);

    /// <summary>
    /// Event raised when the extension token context changes.
    /// </summary>
    event EventHandler<TokenContextChangedEventArgs>? ExtensionAuthenticationChanged;

    /// <summary>
    /// Event raised when a token refresh fails.
    /// </summary>
    event EventHandler<TokenRefreshFailedEventArgs>? TokenRefreshFailed;
}
