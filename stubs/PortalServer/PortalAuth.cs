// Stands in for the portal back end (the product's own server, not in this repository):
// its token service (extension sign-in with SIP credentials, refresh) and a plain OAuth 2.0 /
// OpenID Connect sign-in provider (authorize, code + PKCE, token, refresh, userinfo).
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;

namespace PortalServer;

public sealed class Session
{
    public string AccessToken { get; init; } = "";
    public string RefreshToken { get; init; } = "";
    public Guid? UserId { get; init; }
    public Guid? ExtensionId { get; init; }
    public string Scope { get; init; } = "";
    public DateTime ExpiresAt { get; init; }
    public DateTime RefreshExpiresAt { get; init; }
    public bool Revoked { get; set; }
}

public sealed record AuthCode(string Code, Guid UserId, string ClientId, string RedirectUri, string Scope, string? Nonce, string? CodeChallenge, string? ChallengeMethod, DateTime ExpiresAt);

public sealed class PortalAuth
{
    public const string DesktopClientId = "beacon-desktop";
    public static readonly string[] DesktopRedirectUris =
    {
        "beacon://oauth/callback",
        "http://127.0.0.1:51847/callback", "http://127.0.0.1:51848/callback",
        "http://127.0.0.1:51849/callback", "http://127.0.0.1:51850/callback"
    };

    private readonly object _gate = new();
    private readonly Dictionary<string, Session> _byAccess = new();
    private readonly Dictionary<string, Session> _byRefresh = new();
    private readonly Dictionary<string, AuthCode> _codes = new();
    private readonly byte[] _idTokenKey = RandomNumberGenerator.GetBytes(32);
    private readonly TimeSpan _accessLifetime;

    public PortalAuth(IConfiguration config)
    {
        _accessLifetime = TimeSpan.FromSeconds(int.TryParse(config["Auth:AccessTokenSeconds"], out var s) ? s : 3600);
    }

    public int AccessLifetimeSeconds => (int)_accessLifetime.TotalSeconds;

    public Session Issue(Guid? userId, Guid? extensionId, string scope)
    {
        var now = DateTime.UtcNow;
        var session = new Session
        {
            AccessToken = "at_" + Media.NewSecret(), RefreshToken = "rt_" + Media.NewSecret(),
            UserId = userId, ExtensionId = extensionId, Scope = scope,
            ExpiresAt = now.Add(_accessLifetime), RefreshExpiresAt = now.AddDays(30)
        };
        lock (_gate)
        {
            _byAccess[session.AccessToken] = session;
            _byRefresh[session.RefreshToken] = session;
        }
        return session;
    }

    /// <summary>The live session behind a bearer token, or null when unknown, expired or revoked.</summary>
    public Session? FromAccessToken(string? token)
    {
        if (string.IsNullOrEmpty(token)) return null;
        lock (_gate)
        {
            return _byAccess.TryGetValue(token, out var s) && !s.Revoked && s.ExpiresAt > DateTime.UtcNow ? s : null;
        }
    }

    /// <summary>
    /// Rotates a refresh token: it can be used once, and a new pair is returned. The old access
    /// token keeps working until it expires.
    /// </summary>
    public Session? Refresh(string? refreshToken)
    {
        if (string.IsNullOrEmpty(refreshToken)) return null;
        Session old;
        lock (_gate)
        {
            if (!_byRefresh.Remove(refreshToken, out old!) || old.Revoked || old.RefreshExpiresAt <= DateTime.UtcNow) return null;
        }
        return Issue(old.UserId, old.ExtensionId, old.Scope);
    }

    public bool Revoke(string? token)
    {
        if (string.IsNullOrEmpty(token)) return false;
        lock (_gate)
        {
            if (!_byRefresh.TryGetValue(token, out var s) && !_byAccess.TryGetValue(token, out s)) return false;
            s.Revoked = true;
            _byRefresh.Remove(s.RefreshToken);
            return true;
        }
    }

    public AuthCode NewCode(Guid userId, string clientId, string redirectUri, string scope, string? nonce, string? challenge, string? method)
    {
        var code = new AuthCode("ac_" + Media.NewSecret(), userId, clientId, redirectUri, scope, nonce, challenge, method, DateTime.UtcNow.AddMinutes(5));
        lock (_gate) _codes[code.Code] = code;
        return code;
    }

    /// <summary>
    /// Takes a code once. It must not be expired, must be asked for by the client and redirect
    /// URI it was given to, and must match its PKCE challenge when one was sent.
    /// </summary>
    public AuthCode? RedeemCode(string? code, string? clientId, string? redirectUri, string? verifier)
    {
        if (string.IsNullOrEmpty(code)) return null;
        AuthCode? found;
        lock (_gate)
        {
            if (!_codes.Remove(code, out found)) return null;
        }
        if (found.ExpiresAt <= DateTime.UtcNow || found.ClientId != clientId || found.RedirectUri != redirectUri) return null;
        if (found.CodeChallenge is { } challenge)
        {
            if (string.IsNullOrEmpty(verifier)) return null;
            var expected = found.ChallengeMethod == "S256"
                ? Base64Url(SHA256.HashData(Encoding.ASCII.GetBytes(verifier)))
                : verifier;
            if (expected != challenge) return null;
        }
        return found;
    }

    /// <summary>A signed (HS256) OpenID Connect ID token for the user.</summary>
    public string IdToken(string issuer, PortalUser user, string clientId, string? nonce)
    {
        var now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
        var header = Base64Url(JsonSerializer.SerializeToUtf8Bytes(new { alg = "HS256", typ = "JWT" }));
        var claims = new Dictionary<string, object?>
        {
            ["iss"] = issuer, ["sub"] = user.Id.ToString(), ["aud"] = clientId, ["iat"] = now, ["exp"] = now + AccessLifetimeSeconds,
            ["email"] = user.Email, ["name"] = user.Name, ["role"] = user.Roles
        };
        if (nonce != null) claims["nonce"] = nonce;
        var payload = Base64Url(JsonSerializer.SerializeToUtf8Bytes(claims));
        var signature = Base64Url(HMACSHA256.HashData(_idTokenKey, Encoding.ASCII.GetBytes(header + "." + payload)));
        return $"{header}.{payload}.{signature}";
    }

    public static string Base64Url(byte[] bytes) => Convert.ToBase64String(bytes).TrimEnd('=').Replace('+', '-').Replace('/', '_');
}
