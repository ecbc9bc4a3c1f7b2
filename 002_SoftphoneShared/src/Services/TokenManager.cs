/*
 * Keeps per-extension API tokens in an in-memory cache, backed by a JSON copy in secure storage
 * and a plain-storage list of signed-in extension ids plus an optional default id. Sign-in and
 * refresh both go through PostForTokensAsync, and StoreAsync writes the result to cache, secure
 * storage and the list. GetExtensionTokenAsync hands out the cached access token until it is
 * within a minute of expiry, then trades the refresh token for new tokens, and raises
 * TokenRefreshFailed when that fails. Re-authentication needs SetSipAccountService to have been
 * called first. One semaphore guards the cache and storage, and the HTTP calls run outside it.
 */
using System.Net.Http.Json;
using System.Text.Json;
using DataModels.ApiModels.Auth;
using DataModels.ApiModels.SoftPhone;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using Softphone.Shared.Models.Api;
using Softphone.Shared.Services.Interfaces;

namespace Softphone.Shared.Services;

/// <summary>
/// Keeps the API tokens of each extension (SIP account). An extension signs in with its SIP
/// credentials; its tokens are kept in secure storage, refreshed shortly before they expire, and
/// obtained again from the stored account credentials when the refresh token is refused.
/// </summary>
public class TokenManager : ITokenManager
{
    /// <summary>
    /// Joined with the extension Guid to form the secure-storage key that holds that extension's
    /// serialized TokenContext.
    /// </summary>
    private const string TokenKeyPrefix = "ext_token_";
    /// <summary>
    /// Plain (not secure) storage key for the list of extension ids that have stored tokens;
    /// StoreAsync appends to it and logout removes from it.
    /// </summary>
    private const string AuthenticatedExtensionsKey = "authenticated_extensions";
    /// <summary>
    /// The default id is stored as a Guid string, so it is compared and parsed as text.
    /// </summary>
    private const string DefaultExtensionKey = "default_extension_id";
    /// <summary>
    /// Both paths start with "/" and are appended to _baseUrl, which is why the constructor trims
    /// its trailing slash.
    /// </summary>
    private const string TokenPath = "/api/v1/auth/token";
    private const string RefreshPath = "/api/v1/auth/refresh";

    /// <summary>A token this close to its expiry is refreshed before it is handed out.</summary>
    private static readonly TimeSpan RefreshMargin = TimeSpan.FromSeconds(60);

    private static readonly JsonSerializerOptions JsonOptions = new(JsonSerializerDefaults.Web);

    private readonly IHttpClientFactory _httpClientFactory;
    private readonly IStorageService _storageService;
    private readonly ILogger<TokenManager>? _logger;
    private readonly string _baseUrl;
    /// <summary>
    /// Mirrors secure storage: filled by LoadAsync and StoreAsync, emptied per extension by logout
    /// and InvalidateExtensionTokenCache.
    /// </summary>
    private readonly Dictionary<Guid, TokenContext> _cache = new();
    /// <summary>
    /// Not reentrant, so code that holds it calls only GetStoredExtensionsAsync and storage
    /// directly, never LoadAsync or GetAuthenticatedExtensionsAsync, which would wait on it
    /// forever.
    /// </summary>
    private readonly SemaphoreSlim _lock = new(1, 1);
    /// <summary>
    /// Stays null until SetSipAccountService runs; until then ReauthenticateExtensionAsync returns
    /// false.
    /// </summary>
    private ISipAccountService? _sipAccountService;

    public event EventHandler<TokenContextChangedEventArgs>? ExtensionAuthenticationChanged;
    public event EventHandler<TokenRefreshFailedEventArgs>? TokenRefreshFailed;

    public TokenManager(
        IHttpClientFactory httpClientFactory,
        IStorageService storageService,
        IConfiguration configuration,
        ILogger<TokenManager>? logger = null)
    {
        _httpClientFactory = httpClientFactory;
        _storageService = storageService;
        _logger = logger;
        // Prefers ExtensionServicesBaseUrl and falls back to BaseUrl, else empty; a value ending
        // in "/" would otherwise give a double slash before "api".
        _baseUrl = (configuration["ApiSettings:ExtensionServicesBaseUrl"]
                    ?? configuration["ApiSettings:BaseUrl"]
                    ?? string.Empty).TrimEnd('/');
    }

    /// <summary>The account service that re-authentication reads; a deleted account's extension is signed out.</summary>
    public void SetSipAccountService(ISipAccountService sipAccountService)
    {
        _sipAccountService = sipAccountService;
        // The sign-out is started but not awaited, so the event handler returns before storage is
        // cleared.
        sipAccountService.AccountDeleted += (_, e) => _ = LogoutExtensionAsync(e.Account.Id);
    }

    public async Task<bool> AuthenticateExtensionAsync(Guid extensionId, string authName, string domain, string password, CancellationToken cancellationToken = default)
    {
        var request = new OAuthTokenRequest { Username = authName, Domain = domain, Password = password };
        // A null result covers a refused request, a network failure and an answer without an
        // access token alike.
        var tokens = await PostForTokensAsync(TokenPath, request, cancellationToken);
        if (tokens == null)
        {
            _logger?.LogWarning("[TOKENS] Sign-in refused for extension {ExtensionId} ({AuthName}@{Domain})", extensionId, authName, domain);
            return false;
        }

        // Overwrites any earlier tokens for this extension and adds it to the signed-in list if it
        // is missing.
        await StoreAsync(extensionId, tokens);
        _logger?.LogInformation("[TOKENS] Extension {ExtensionId} signed in", extensionId);
        ExtensionAuthenticationChanged?.Invoke(this, new TokenContextChangedEventArgs(extensionId, true));
        return true;
    }

    public async Task<string?> GetExtensionTokenAsync(Guid extensionId, CancellationToken cancellationToken = default)
    {
        var context = await LoadAsync(extensionId);
        if (context == null)
        {
            return null;
        }

        // For example, an expiry 90 seconds away leaves 30 seconds after the 60-second margin, so
        // the cached token is returned; an expiry 30 seconds away (or one already past) falls
        // through to the refresh.
        if (context.ExpiresAt - RefreshMargin > DateTime.UtcNow)
        {
            return context.AccessToken;
        }

        // Expired or about to: use the refresh token.
        if (!string.IsNullOrEmpty(context.RefreshToken))
        {
            // The refresh is posted without holding _lock; only StoreAsync takes it, to save the
            // answer.
            var tokens = await PostForTokensAsync(RefreshPath, new RefreshTokenRequest { RefreshToken = context.RefreshToken }, cancellationToken);
            if (tokens != null)
            {
                // A refresh answer without a new refresh token keeps the old one.
                tokens.RefreshToken ??= context.RefreshToken;
                // Keeps the phone system id when the refresh answer omits it, because StoreAsync
                // builds the context only from the answer.
                tokens.PhoneSystemId ??= context.PhoneSystemId;
                var refreshed = await StoreAsync(extensionId, tokens);
                _logger?.LogDebug("[TOKENS] Refreshed token for extension {ExtensionId}", extensionId);
                return refreshed.AccessToken;
            }
        }

        // Reached both when there is no refresh token and when the refresh is refused; the stored
        // context is left unchanged, so each later call tries the refresh again and raises the
        // event again.
        _logger?.LogWarning("[TOKENS] Token refresh failed for extension {ExtensionId}", extensionId);
        TokenRefreshFailed?.Invoke(this, new TokenRefreshFailedEventArgs(extensionId, "Token refresh failed"));
        return null;
    }

    public async Task<bool> IsExtensionAuthenticatedAsync(Guid extensionId)
    {
        // Checks only that a context exists, in cache or storage, and not whether its token has
        // expired.
        return await LoadAsync(extensionId) != null;
    }

    public async Task LogoutExtensionAsync(Guid extensionId, CancellationToken cancellationToken = default)
    {
        await _lock.WaitAsync(cancellationToken);
        try
        {
            // Cache and secure token go first, then the id leaves the list, then the default is
            // cleared if it named this extension, all under one hold of the lock.
            _cache.Remove(extensionId);
            await _storageService.RemoveSecureAsync(TokenKey(extensionId));

            var extensions = await GetStoredExtensionsAsync();
            if (extensions.Remove(extensionId))
            {
                await _storageService.SetAsync(AuthenticatedExtensionsKey, extensions);
            }

            if (await _storageService.GetAsync<string>(DefaultExtensionKey) == extensionId.ToString())
            {
                await _storageService.RemoveAsync(DefaultExtensionKey);
            }
        }
        finally
        {
            _lock.Release();
        }

        _logger?.LogInformation("[TOKENS] Extension {ExtensionId} signed out", extensionId);
        // Raised after the lock is released, so handlers may call back into this manager.
        ExtensionAuthenticationChanged?.Invoke(this, new TokenContextChangedEventArgs(extensionId, false));
    }

    public void InvalidateExtensionTokenCache(Guid extensionId)
    {
        // Blocks the calling thread until the lock is free; only the cache entry goes, so the next
        // LoadAsync reads the tokens again from secure storage.
        _lock.Wait();
        try
        {
            _cache.Remove(extensionId);
        }
        finally
        {
            _lock.Release();
        }
    }

    public async Task<bool> ReauthenticateExtensionAsync(Guid extensionId, CancellationToken cancellationToken = default)
    {
        if (_sipAccountService == null)
        {
            _logger?.LogWarning("[TOKENS] Cannot re-authenticate {ExtensionId}: no account service", extensionId);
            return false;
        }

        var account = await _sipAccountService.GetAccountAsync(extensionId);
        if (account == null)
        {
            _logger?.LogWarning("[TOKENS] Cannot re-authenticate {ExtensionId}: account not found", extensionId);
            return false;
        }

        // The account's own password is preferred; an empty one falls back to the secure-storage
        // entry for this extension.
        var password = account.Password;
        if (string.IsNullOrEmpty(password))
        {
            password = await _storageService.GetSecureAsync($"sip_password_{extensionId}");
        }

        if (string.IsNullOrEmpty(password))
        {
            _logger?.LogWarning("[TOKENS] Cannot re-authenticate {ExtensionId}: no stored password", extensionId);
            return false;
        }

        // A null domain is sent as an empty string; success stores new tokens and raises
        // ExtensionAuthenticationChanged as a normal sign-in does.
        return await AuthenticateExtensionAsync(extensionId, account.Username, account.Domain ?? string.Empty, password, cancellationToken);
    }

    public Task<TokenContext?> GetExtensionContextAsync(Guid extensionId) => LoadAsync(extensionId);

    public async Task<List<Guid>> GetAuthenticatedExtensionsAsync()
    {
        // Taken because StoreAsync and logout rewrite this list while holding the lock.
        await _lock.WaitAsync();
        try
        {
            return await GetStoredExtensionsAsync();
        }
        finally
        {
            _lock.Release();
        }
    }

    /// <summary>The extension chosen as default, else the first one signed in; null when none is.</summary>
    public async Task<Guid?> GetDefaultExtensionIdAsync()
    {
        var extensions = await GetAuthenticatedExtensionsAsync();
        var stored = await _storageService.GetAsync<string>(DefaultExtensionKey);
        // For example, a stored default whose extension has since signed out is not in the list,
        // so the first signed-in extension is returned instead.
        if (Guid.TryParse(stored, out var defaultId) && extensions.Contains(defaultId))
        {
            return defaultId;
        }

        return extensions.Count > 0 ? extensions[0] : null;
    }

    public async Task SetDefaultExtensionAsync(Guid extensionId)
    {
        // Not checked against the signed-in list; GetDefaultExtensionIdAsync ignores the value
        // while its extension is not in that list.
        await _storageService.SetAsync(DefaultExtensionKey, extensionId.ToString());
    }

    public async Task LogoutAllExtensionsAsync(CancellationToken cancellationToken = default)
    {
        // The list is read once up front; each logout then rewrites the stored list, not this
        // copy, so every id read here is visited.
        foreach (var extensionId in await GetAuthenticatedExtensionsAsync())
        {
            await LogoutExtensionAsync(extensionId, cancellationToken);
        }
    }

    private static string TokenKey(Guid extensionId) => $"{TokenKeyPrefix}{extensionId}";

    private async Task<List<Guid>> GetStoredExtensionsAsync()
    {
        // A missing key yields an empty list, which callers may change and write back.
        return await _storageService.GetAsync<List<Guid>>(AuthenticatedExtensionsKey) ?? new List<Guid>();
    }

    private async Task<TokenContext?> LoadAsync(Guid extensionId)
    {
        await _lock.WaitAsync();
        try
        {
            // A hit returns the cached instance itself, with no storage read.
            if (_cache.TryGetValue(extensionId, out var cached))
            {
                return cached;
            }

            var json = await _storageService.GetSecureAsync(TokenKey(extensionId));
            if (string.IsNullOrEmpty(json))
            {
                return null;
            }

            // A JSON "null" deserializes to null, which is returned but not cached.
            var context = JsonSerializer.Deserialize<TokenContext>(json, JsonOptions);
            if (context != null)
            {
                _cache[extensionId] = context;
            }
            return context;
        }
        finally
        {
            _lock.Release();
        }
    }

    private async Task<TokenContext> StoreAsync(Guid extensionId, OAuthTokenResponse tokens)
    {
        // ExpiresAt counts ExpiresIn from the moment of storing; for example, ExpiresIn 3600 gives
        // one hour from now.
        var context = new TokenContext
        {
            ExtensionId = extensionId,
            AccessToken = tokens.AccessToken,
            RefreshToken = tokens.RefreshToken,
            ExpiresAt = DateTime.UtcNow.AddSeconds(tokens.ExpiresIn),
            PhoneSystemId = tokens.PhoneSystemId
        };

        await _lock.WaitAsync();
        try
        {
            // The cache is set before the storage write, so readers waiting on the lock see the
            // new context once it is released.
            _cache[extensionId] = context;
            await _storageService.SetSecureAsync(TokenKey(extensionId), JsonSerializer.Serialize(context, JsonOptions));

            var extensions = await GetStoredExtensionsAsync();
            // Adding only when absent keeps the id list free of duplicates across repeated
            // sign-ins and refreshes.
            if (!extensions.Contains(extensionId))
            {
                extensions.Add(extensionId);
                await _storageService.SetAsync(AuthenticatedExtensionsKey, extensions);
            }
        }
        finally
        {
            _lock.Release();
        }

        return context;
    }

    /// <summary>Posts a token request; null when the API refuses it or cannot be reached.</summary>
    private async Task<OAuthTokenResponse?> PostForTokensAsync<TRequest>(string path, TRequest body, CancellationToken cancellationToken)
    {
        try
        {
            // A client named after this class, so its settings come from wherever that name is
            // registered.
            var client = _httpClientFactory.CreateClient(nameof(TokenManager));
            using var response = await client.PostAsJsonAsync(_baseUrl + path, body, JsonOptions, cancellationToken);
            if (!response.IsSuccessStatusCode)
            {
                _logger?.LogWarning("[TOKENS] {Path} answered {Status}", path, response.StatusCode);
                return null;
            }

            var tokens = await response.Content.ReadFromJsonAsync<OAuthTokenResponse>(JsonOptions, cancellationToken);
            // A success answer without an access token counts as a refusal, so callers never store
            // an empty token.
            return string.IsNullOrEmpty(tokens?.AccessToken) ? null : tokens;
        }
        catch (Exception ex) when (ex is HttpRequestException or TaskCanceledException or JsonException)
        {
            _logger?.LogWarning(ex, "[TOKENS] {Path} failed", path);
            return null;
        }
    }
}
