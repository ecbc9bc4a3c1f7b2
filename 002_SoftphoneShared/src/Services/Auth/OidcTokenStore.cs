using System.Text.Json;
using Microsoft.Extensions.Logging;
using Softphone.Shared.Services.Interfaces;

namespace Softphone.Shared.Services.Auth;

/// <summary>
/// The portal sign-in tokens of the one signed-in user.
/// </summary>
public sealed class OidcTokenSet
{
    public string AccessToken { get; set; } = string.Empty;
    public string? RefreshToken { get; set; }
    public string? IdToken { get; set; }
    public DateTimeOffset ExpiresAt { get; set; }
    /// <summary>The portal that issued them; a refresh goes back to it.</summary>
    public string PortalBaseUrl { get; set; } = string.Empty;
    public string? Email { get; set; }
    public string? Name { get; set; }
}

/// <summary>
/// Keeps the sign-in tokens in secure storage so the session survives a restart. Where secure
/// storage is unavailable they are held in memory only, and <see cref="IsMemoryOnly"/> says so.
/// </summary>
public sealed class OidcTokenStore
{
    private const string Key = "beacon.oidc.tokens";

    private readonly IStorageService _storage;
    private readonly ILogger<OidcTokenStore>? _logger;
    private OidcTokenSet? _memory;

    public OidcTokenStore(IStorageService storage, ILogger<OidcTokenStore>? logger = null)
    {
        _storage = storage;
        _logger = logger;
    }

    /// <summary>True when the last save could not reach secure storage.</summary>
    public bool IsMemoryOnly { get; private set; }

    public async Task<OidcTokenSet?> LoadAsync()
    {
        if (_memory is not null)
        {
            return _memory;
        }

        try
        {
            var json = await _storage.GetSecureAsync(Key);
            _memory = string.IsNullOrEmpty(json) ? null : JsonSerializer.Deserialize<OidcTokenSet>(json);
        }
        catch (Exception ex)
        {
            // Unreadable or corrupt: treated as signed out.
            _logger?.LogWarning(ex, "Stored sign-in tokens could not be read");
            _memory = null;
        }
        return _memory;
    }

    public async Task SaveAsync(OidcTokenSet tokens)
    {
        _memory = tokens;
        try
        {
            await _storage.SetSecureAsync(Key, JsonSerializer.Serialize(tokens));
            IsMemoryOnly = false;
        }
        catch (Exception ex)
        {
            _logger?.LogWarning(ex, "Secure storage unavailable; the sign-in lasts for this session only");
            IsMemoryOnly = true;
        }
    }

    public async Task ClearAsync()
    {
        _memory = null;
        IsMemoryOnly = false;
        try
        {
            await _storage.RemoveSecureAsync(Key);
        }
        catch (Exception ex)
        {
            _logger?.LogWarning(ex, "Stored sign-in tokens could not be removed");
        }
    }
}
