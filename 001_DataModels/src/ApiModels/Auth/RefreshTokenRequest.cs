using System.Text.Json.Serialization;

namespace DataModels.ApiModels.Auth;

/// <summary>
/// Represents a request to refresh an authentication token.
/// </summary>
public class RefreshTokenRequest
{
    /// <summary>
    /// Gets or sets the refresh token value.
    /// </summary>
    [JsonPropertyName("refreshToken")]
    public string RefreshToken { get; set; }
}
