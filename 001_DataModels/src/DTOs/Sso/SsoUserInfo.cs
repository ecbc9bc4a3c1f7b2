using System;
using System.Collections.Generic;

namespace DataModels.DTOs.Sso
{
/// <summary>
/// Represents user information retrieved from an external SSO provider
/// </summary>
public class SsoUserInfo
{
    /// <summary>
    /// The subject identifier (unique user ID within the SSO provider)
    /// </summary>
    public String SubjectId { get; set; } = string.Empty;

    /// <summary>
    /// The user's email address
    /// </summary>
    public String Email { get; set; } = string.Empty;

    /// <summary>
    /// Whether the email has been verified by the SSO provider
    /// </summary>
    public bool EmailVerified { get; set; }

    /// <summary>
    /// The user's first name
    /// </summary>
    public String? FirstName { get; set; }

    /// <summary>
    /// The user's last name
    /// </summary>
    public String? LastName { get; set; }

    /// <summary>
    /// The user's display name
    /// </summary>
    public String? DisplayName { get; set; }

    /// <summary>
    /// URL to the user's profile picture
    /// </summary>
    public String? PictureUrl { get; set; }

    /// <summary>
    /// Groups the user belongs to in the SSO provider
    /// </summary>
    public List<String> Groups { get; set; } = new List<String>();

    /// <summary>
    /// Access token for SSO provider API calls (optional)
    /// </summary>
    public string? AccessToken { get; set; }

    /// <summary>
    /// Refresh token for SSO provider API calls (optional)
    /// </summary>
    public string? RefreshToken { get; set; }

    /// <summary>
    /// Token expiration time (if access token is available)
    /// </summary>
    public DateTime? TokenExpiresAt { get; set; }

    /// <summary>
    /// Additional claims/attributes from the SSO provider
    /// </summary>
    public Dictionary<string, string> AdditionalClaims { get; set; } = new Dictionary<string, string>();
}
}
