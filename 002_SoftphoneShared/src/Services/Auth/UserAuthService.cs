/*
 * Runs the portal sign-in and keeps the in-memory session (_tokens, CurrentUser) in step with
 * OidcTokenStore. SignInAsync builds a PKCE authorize URL, lets the redirect session do the
 * browser step, checks the returned state, swaps the code for tokens and reads the userinfo
 * profile before adopting the session. TryRestoreAsync rebuilds the session from stored tokens,
 * refreshing once if they are near expiry and once more if they are refused. GetAccessTokenAsync
 * and RefreshAccessTokenAsync serve outgoing requests, and the semaphore lets only one refresh run
 * at a time. SetSessionAsync and ClearSessionAsync are the only places that change both the fields
 * and the store and then raise AuthStateChanged.
 */
using System.Buffers.Text;
using System.Net;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;
using Microsoft.Extensions.Logging;
using DataModels.ApiModels.SoftPhone;
using Softphone.Shared.Models;

namespace Softphone.Shared.Services.Auth;

/// <summary>
/// Portal sign-in: OAuth 2.0 authorization code with PKCE against the portal's OpenID Connect
/// endpoints (found through its discovery document), the browser step run by the platform's
/// <see cref="IOAuthRedirectHandler"/>. Tokens are kept by <see cref="OidcTokenStore"/> and renewed
/// with the refresh token a minute before they expire or when the server refuses them.
/// </summary>
public sealed class UserAuthService : IUserAuthService
{
    /// <summary>
    /// Tokens count as expired this long before ExpiresAt, e.g. a token with expires_in 3600 is
    /// refreshed from 3540 s on.
    /// </summary>
    private static readonly TimeSpan RefreshMargin = TimeSpan.FromSeconds(60);

    private readonly IOAuthRedirectHandler _redirectHandler;
    private readonly IPortalHostProvider _portalHost;
    private readonly OidcTokenStore _store;
    private readonly IHttpClientFactory _httpClientFactory;
    private readonly ILogger<UserAuthService>? _logger;
    /// <summary>
    /// A single permit, so concurrent 401s queue here and later callers find the token the first
    /// caller already replaced.
    /// </summary>
    private readonly SemaphoreSlim _refreshLock = new(1, 1);
    /// <summary>
    /// Keyed by portal URL, ignoring case, and never evicted; locked because sign-in, restore and
    /// refresh can fetch it at the same time.
    /// </summary>
    private readonly Dictionary<string, DiscoveryDocument> _discovery = new(StringComparer.OrdinalIgnoreCase);
    /// <summary>
    /// Null means signed out; IsSignedIn and GetAccessTokenAsync read only this field, not the
    /// store.
    /// </summary>
    private OidcTokenSet? _tokens;

    public UserAuthService(
        IOAuthRedirectHandler redirectHandler,
        IPortalHostProvider portalHost,
        OidcTokenStore store,
        IHttpClientFactory httpClientFactory,
        ILogger<UserAuthService>? logger = null)
    {
        _redirectHandler = redirectHandler;
        _portalHost = portalHost;
        _store = store;
        _httpClientFactory = httpClientFactory;
        _logger = logger;
    }

    public SignedInUser? CurrentUser { get; private set; }

    public bool IsSignedIn => _tokens is not null;

    public bool IsSessionMemoryOnly => _store.IsMemoryOnly;

    public event EventHandler? AuthStateChanged;

    public async Task SignInAsync(CancellationToken cancellationToken = default)
    {
        var portal = await _portalHost.GetPortalBaseUrlAsync(cancellationToken);
        var discovery = await GetDiscoveryAsync(portal, cancellationToken);

        // The PKCE verifier is 32 random bytes, which base64url-encode to 43 characters. Its
        // SHA-256 travels as the S256 challenge, and the verifier itself is sent only in the code
        // exchange.
        var verifier = Base64Url.EncodeToString(RandomNumberGenerator.GetBytes(32));
        var challenge = Base64Url.EncodeToString(SHA256.HashData(Encoding.ASCII.GetBytes(verifier)));
        // Compared with the returned state below, so an answer that belongs to another request is
        // rejected.
        var state = Base64Url.EncodeToString(RandomNumberGenerator.GetBytes(16));
        var nonce = Base64Url.EncodeToString(RandomNumberGenerator.GetBytes(16));

        // The session stays open until the method ends, because the code exchange must repeat the
        // same redirect_uri.
        await using var session = await _redirectHandler.BeginAsync(cancellationToken);
        var authorizeUrl = new Uri(discovery.AuthorizationEndpoint + "?" + Form(
            ("response_type", "code"),
            ("client_id", BeaconDesktopOAuth.ClientId),
            ("redirect_uri", session.RedirectUri),
            ("scope", BeaconDesktopOAuth.Scopes),
            ("state", state),
            ("nonce", nonce),
            ("code_challenge", challenge),
            ("code_challenge_method", "S256")));

        var result = await session.CompleteAsync(authorizeUrl, cancellationToken);
        // The checks run in order: a refusal from the portal, then a state mismatch, then a
        // missing code.
        if (result.TryGetValue("error", out var error))
        {
            throw new System.Security.Authentication.AuthenticationException($"Sign-in was refused ({error}).");
        }
        if (!result.TryGetValue("state", out var returnedState) || returnedState != state)
        {
            throw new System.Security.Authentication.AuthenticationException("Sign-in answer did not match the request.");
        }
        if (!result.TryGetValue("code", out var code) || string.IsNullOrEmpty(code))
        {
            throw new System.Security.Authentication.AuthenticationException("Sign-in returned no authorization code.");
        }

        // Null from RequestTokensAsync (400/401 or no access token) becomes an
        // AuthenticationException; other HTTP failures throw from EnsureSuccessStatusCode.
        var tokens = await RequestTokensAsync(discovery, portal, cancellationToken,
            ("grant_type", "authorization_code"),
            ("code", code),
            ("redirect_uri", session.RedirectUri),
            ("client_id", BeaconDesktopOAuth.ClientId),
            ("code_verifier", verifier))
            ?? throw new System.Security.Authentication.AuthenticationException("The portal did not accept the sign-in.");

        // The profile is read before the session is adopted, so tokens that cannot read userinfo
        // are never kept.
        var profile = await GetProfileAsync(discovery, tokens.AccessToken, cancellationToken)
            ?? throw new System.Security.Authentication.AuthenticationException("The signed-in user's profile could not be read.");
        await SetSessionAsync(tokens, profile);
        _logger?.LogInformation("Signed in to {Portal} as {Email}", portal, profile.Email);
    }

    public async Task SignOutAsync(CancellationToken cancellationToken = default)
    {
        // Falls back to the store so that signing out before any restore still deletes the
        // persisted tokens.
        var tokens = _tokens ?? await _store.LoadAsync();
        if (tokens is null)
        {
            return;
        }

        // Local state is cleared before the network call, so the user is signed out even if
        // revocation fails or hangs.
        _tokens = null;
        CurrentUser = null;
        await _store.ClearAsync();

        // Revoking is a courtesy to the portal; signing out locally does not wait on it succeeding.
        try
        {
            var discovery = await GetDiscoveryAsync(tokens.PortalBaseUrl, cancellationToken);
            // Revokes only when the portal advertises a revocation endpoint and a refresh token
            // exists.
            if (discovery.RevocationEndpoint is { } revocation && tokens.RefreshToken is { } refresh)
            {
                using var content = new FormUrlEncodedContent(new Dictionary<string, string>
                {
                    ["token"] = refresh,
                    ["token_type_hint"] = "refresh_token",
                    ["client_id"] = BeaconDesktopOAuth.ClientId
                });
                using var _ = await Http().PostAsync(revocation, content, cancellationToken);
            }
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            _logger?.LogDebug(ex, "Refresh token not revoked");
        }
        // Reached after a completed or failed revocation; if the call is cancelled, the exception
        // escapes and this event is not raised.
        AuthStateChanged?.Invoke(this, EventArgs.Empty);
    }

    public async Task<bool> TryRestoreAsync(CancellationToken cancellationToken = default)
    {
        var tokens = await _store.LoadAsync();
        if (tokens is null)
        {
            return false;
        }

        try
        {
            var discovery = await GetDiscoveryAsync(tokens.PortalBaseUrl, cancellationToken);
            // Stored tokens near or past expiry are refreshed before any profile call is made.
            if (tokens.ExpiresAt - RefreshMargin <= DateTimeOffset.UtcNow)
            {
                tokens = await RefreshAsync(discovery, tokens, cancellationToken);
            }
            // Trace for a token revoked early: the profile call gets a 401 and returns null, one
            // refresh follows, and the profile is read again with the new token.
            var profile = tokens is null ? null : await GetProfileAsync(discovery, tokens.AccessToken, cancellationToken);
            if (profile is null && tokens is not null)
            {
                // Refused before its time (revoked or the server restarted): one refresh.
                tokens = await RefreshAsync(discovery, tokens, cancellationToken);
                profile = tokens is null ? null : await GetProfileAsync(discovery, tokens.AccessToken, cancellationToken);
            }
            // Tokens end up null when there is no refresh token or the refresh was refused; in
            // either case the stored session is deleted.
            if (tokens is null || profile is null)
            {
                await ClearSessionAsync();
                return false;
            }

            await SetSessionAsync(tokens, profile);
            return true;
        }
        catch (HttpRequestException ex)
        {
            // The portal is unreachable: the stored session is kept for the next attempt.
            _logger?.LogWarning(ex, "Session not restored: the portal could not be reached");
            // Only HttpRequestException keeps the stored tokens; _tokens stays null, so the user
            // counts as signed out until a later restore succeeds.
            return false;
        }
    }

    public async Task<string?> GetAccessTokenAsync(CancellationToken cancellationToken = default)
    {
        var tokens = _tokens;
        if (tokens is null)
        {
            return null;
        }
        // The fast path takes no lock; only tokens within the margin go through the serialised
        // refresh.
        if (tokens.ExpiresAt - RefreshMargin > DateTimeOffset.UtcNow)
        {
            return tokens.AccessToken;
        }
        // Passes the current token as the rejected one, so the refresh is skipped only if another
        // caller replaced it in the meantime.
        return await RefreshAccessTokenAsync(tokens.AccessToken, cancellationToken);
    }

    public async Task<string?> RefreshAccessTokenAsync(string rejectedToken, CancellationToken cancellationToken = default)
    {
        // Acquired before the try block, so the finally releases only a permit that was actually
        // taken.
        await _refreshLock.WaitAsync(cancellationToken);
        try
        {
            var tokens = _tokens;
            if (tokens is null)
            {
                return null;
            }
            // Another request already replaced the rejected token.
            if (tokens.AccessToken != rejectedToken && tokens.ExpiresAt - RefreshMargin > DateTimeOffset.UtcNow)
            {
                return tokens.AccessToken;
            }

            // Reached when the held token is the rejected one, or a different token that is also
            // within the refresh margin.
            var discovery = await GetDiscoveryAsync(tokens.PortalBaseUrl, cancellationToken);
            var refreshed = await RefreshAsync(discovery, tokens, cancellationToken);
            if (refreshed is null)
            {
                // A refused refresh ends the session; the null return makes the handler pass the
                // original 401 on.
                await ClearSessionAsync();
                return null;
            }

            // A refresh answer carries no profile, so email and name move over from the old set,
            // and CurrentUser is left as it was.
            refreshed.Email = tokens.Email;
            refreshed.Name = tokens.Name;
            _tokens = refreshed;
            // Saved before the event, so handlers that reload from the store see the new tokens.
            await _store.SaveAsync(refreshed);
            AuthStateChanged?.Invoke(this, EventArgs.Empty);
            return refreshed.AccessToken;
        }
        finally
        {
            _refreshLock.Release();
        }
    }

    private async Task SetSessionAsync(OidcTokenSet tokens, UserProfile profile)
    {
        // Email and name are stored with the tokens so that later refreshes can carry them
        // forward.
        tokens.Email = profile.Email;
        tokens.Name = profile.Name;
        _tokens = tokens;
        CurrentUser = new SignedInUser { Email = profile.Email, Name = profile.Name };
        await _store.SaveAsync(tokens);
        AuthStateChanged?.Invoke(this, EventArgs.Empty);
    }

    private async Task ClearSessionAsync()
    {
        // The event fires only on a real sign-out, so a failed restore from a signed-out state
        // raises nothing.
        var wasSignedIn = _tokens is not null;
        _tokens = null;
        CurrentUser = null;
        await _store.ClearAsync();
        if (wasSignedIn)
        {
            AuthStateChanged?.Invoke(this, EventArgs.Empty);
        }
    }

    /// <summary>
    /// Without a refresh token this returns null and sends no request.
    /// </summary>
    private Task<OidcTokenSet?> RefreshAsync(DiscoveryDocument discovery, OidcTokenSet tokens, CancellationToken cancellationToken) =>
        string.IsNullOrEmpty(tokens.RefreshToken)
            ? Task.FromResult<OidcTokenSet?>(null)
            : RequestTokensAsync(discovery, tokens.PortalBaseUrl, cancellationToken,
                ("grant_type", "refresh_token"),
                ("refresh_token", tokens.RefreshToken),
                ("client_id", BeaconDesktopOAuth.ClientId));

    /// <summary>Posts to the token endpoint; null when the portal refuses the grant.</summary>
    private async Task<OidcTokenSet?> RequestTokensAsync(DiscoveryDocument discovery, string portal, CancellationToken cancellationToken, params (string Key, string Value)[] fields)
    {
        // Every caller puts grant_type first, which is why fields[0].Value is what the refusal log
        // reports.
        using var content = new FormUrlEncodedContent(fields.Select(f => new KeyValuePair<string, string>(f.Key, f.Value)));
        using var response = await Http().PostAsync(discovery.TokenEndpoint, content, cancellationToken);
        // 400 and 401 mean the grant itself was refused and give null; any other error status
        // throws below.
        if (response.StatusCode is HttpStatusCode.BadRequest or HttpStatusCode.Unauthorized)
        {
            _logger?.LogWarning("Token request ({Grant}) refused: {Body}", fields[0].Value, await response.Content.ReadAsStringAsync(cancellationToken));
            return null;
        }
        response.EnsureSuccessStatusCode();

        var body = await response.Content.ReadFromJsonAsync<TokenResponse>(cancellationToken);
        if (string.IsNullOrEmpty(body?.AccessToken))
        {
            return null;
        }
        // The expiry counts from now, and a missing or zero expires_in means 3600 s. For a code
        // grant there is no refresh_token field, so the fallback is null.
        return new OidcTokenSet
        {
            AccessToken = body.AccessToken,
            // A refresh answer without a new refresh token leaves the old one in use.
            RefreshToken = body.RefreshToken ?? fields.FirstOrDefault(f => f.Key == "refresh_token").Value,
            IdToken = body.IdToken,
            ExpiresAt = DateTimeOffset.UtcNow.AddSeconds(body.ExpiresIn > 0 ? body.ExpiresIn : 3600),
            PortalBaseUrl = portal
        };
    }

    /// <summary>The user's profile; null when the token is refused.</summary>
    private async Task<UserProfile?> GetProfileAsync(DiscoveryDocument discovery, string accessToken, CancellationToken cancellationToken)
    {
        using var request = new HttpRequestMessage(HttpMethod.Get, discovery.UserInfoEndpoint);
        request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", accessToken);
        using var response = await Http().SendAsync(request, cancellationToken);
        // Only 401 means a refused token; other error statuses throw, and TryRestoreAsync catches
        // those only as HttpRequestException.
        if (response.StatusCode == HttpStatusCode.Unauthorized)
        {
            return null;
        }
        response.EnsureSuccessStatusCode();
        return await response.Content.ReadFromJsonAsync<UserProfile>(cancellationToken);
    }

    private async Task<DiscoveryDocument> GetDiscoveryAsync(string portal, CancellationToken cancellationToken)
    {
        // A lock cannot span an await, so the cache is checked, the document is fetched unlocked,
        // and then it is stored. Two concurrent misses both fetch, and the last write wins.
        lock (_discovery)
        {
            if (_discovery.TryGetValue(portal, out var cached))
            {
                return cached;
            }
        }

        // A null document becomes HttpRequestException, which TryRestoreAsync handles like an
        // unreachable portal.
        var document = await Http().GetFromJsonAsync<DiscoveryDocument>(
            portal.TrimEnd('/') + "/.well-known/openid-configuration", cancellationToken)
            ?? throw new HttpRequestException("The portal has no sign-in configuration.");
        lock (_discovery)
        {
            _discovery[portal] = document;
        }
        return document;
    }

    /// <summary>
    /// A client from the factory on each call, under this class's name.
    /// </summary>
    private HttpClient Http() => _httpClientFactory.CreateClient(nameof(UserAuthService));

    /// <summary>
    /// Only values are escaped, e.g. ("scope", "openid profile") gives "scope=openid%20profile";
    /// the keys are used as they are.
    /// </summary>
    private static string Form(params (string Key, string Value)[] fields) =>
        string.Join("&", fields.Select(f => $"{f.Key}={Uri.EscapeDataString(f.Value)}"));

    /// <summary>
    /// Only these four fields of the discovery document are read; any others are ignored.
    /// </summary>
    private sealed class DiscoveryDocument
    {
        [JsonPropertyName("authorization_endpoint")] public string AuthorizationEndpoint { get; set; } = string.Empty;
        [JsonPropertyName("token_endpoint")] public string TokenEndpoint { get; set; } = string.Empty;
        [JsonPropertyName("userinfo_endpoint")] public string UserInfoEndpoint { get; set; } = string.Empty;
        [JsonPropertyName("revocation_endpoint")] public string? RevocationEndpoint { get; set; }
    }

    private sealed class TokenResponse
    {
        [JsonPropertyName("access_token")] public string? AccessToken { get; set; }
        [JsonPropertyName("refresh_token")] public string? RefreshToken { get; set; }
        [JsonPropertyName("id_token")] public string? IdToken { get; set; }
        /// <summary>
        /// Zero when the portal omits expires_in, which RequestTokensAsync turns into 3600 s.
        /// </summary>
        [JsonPropertyName("expires_in")] public int ExpiresIn { get; set; }
    }

    private sealed class UserProfile
    {
        [JsonPropertyName("email")] public string? Email { get; set; }
        [JsonPropertyName("name")] public string? Name { get; set; }
    }
}
