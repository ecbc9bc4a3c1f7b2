namespace DataModels.ApiModels.SoftPhone;

/// <summary>An extension signs in with its SIP credentials.</summary>
public class OAuthTokenRequest
{
    public string Username { get; set; } = string.Empty;
    public string Password { get; set; } = string.Empty;
    public string Domain { get; set; } = string.Empty;
}

/// <summary>The tokens the API issues for an extension.</summary>
public class OAuthTokenResponse
{
    public string AccessToken { get; set; } = string.Empty;
    public string? RefreshToken { get; set; }
    public int ExpiresIn { get; set; }
    public Guid? PhoneSystemId { get; set; }
}

public class UserProfileDto
{
}
