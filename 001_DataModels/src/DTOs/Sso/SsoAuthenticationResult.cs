using System;

namespace DataModels.DTOs.Sso
{
/// <summary>
/// Result of SSO authentication operation
/// </summary>
public class SsoAuthenticationResult
{
    /// <summary>
    /// Whether the authentication was successful
    /// </summary>
    public Boolean Success { get; set; }

    /// <summary>
    /// User information retrieved from the SSO provider (only if successful)
    /// </summary>
    public SsoUserInfo? UserInfo { get; set; }

    /// <summary>
    /// Error message if authentication failed
    /// </summary>
    public String? ErrorMessage { get; set; }

    /// <summary>
    /// Error code for programmatic error handling
    /// </summary>
    public String? ErrorCode { get; set; }

    /// <summary>
    /// State parameter for CSRF protection (should match the initial request)
    /// </summary>
    public String? State { get; set; }

    /// <summary>
    /// Creates a successful authentication result
    /// </summary>
    public static SsoAuthenticationResult CreateSuccess(SsoUserInfo userInfo, String? state = null)
    {
        // The error fields stay null here. State is passed through so the caller can compare it
        // with the value sent in the initial request.
        return new SsoAuthenticationResult
        {
            Success = true,
            UserInfo = userInfo,
            State = state
        };
    }

    /// <summary>
    /// Creates a failed authentication result
    /// </summary>
    public static SsoAuthenticationResult CreateFailure(String errorMessage, String? errorCode = null)
    {
        // UserInfo and State stay null on failure, so read Success before UserInfo.
        return new SsoAuthenticationResult
        {
            Success = false,
            ErrorMessage = errorMessage,
            ErrorCode = errorCode
        };
    }
}
}
