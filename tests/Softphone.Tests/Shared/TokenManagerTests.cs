/*
 * Tests TokenManager's extension sign-in, persistence, refresh and recovery against the fake
 * portal. Tokens written to host.Storage must let a new TokenManager answer without calling the
 * portal. A token near expiry is refreshed with the stored refresh token. A refused refresh or
 * login leaves no token, and the refusal raises TokenRefreshFailed. When the API rejects a token,
 * the client signs in again with the SIP account's credentials and retries.
 */
using System.Net;
using DataModels.ApiModels.SoftPhone;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Softphone.Shared.Models.Api;
using Softphone.Shared.Services;
using Softphone.Shared.Services.Interfaces;

namespace Softphone.Tests.Shared;

public class TokenManagerTests
{
    [Fact]
    public async Task SignedInTokensSurviveARestart()
    {
        using var host = new SharedHost();
        var extension = await host.SignInAsync();

        // Built by hand over the same storage to stand for a restart; host.Storage is the state it
        // shares with the first manager.
        var restarted = new TokenManager(host.Get<IHttpClientFactory>(), host.Storage, host.Get<IConfiguration>());
        Assert.Equal("a1", await restarted.GetExtensionTokenAsync(extension));
        Assert.Equal(FakePortal.PhoneSystemId, (await restarted.GetExtensionContextAsync(extension))?.PhoneSystemId);
        Assert.Equal(extension, await restarted.GetDefaultExtensionIdAsync());
        // Only the login request was ever sent, so the restarted manager answered everything from
        // storage.
        Assert.Contains("\"username\":\"201\"", host.Portal.Requests.Single().Body);
    }

    [Fact]
    public async Task ExpiringTokenIsRefreshedWithTheRefreshToken()
    {
        using var host = new SharedHost();
        // The ten-second lifetime is short enough that the first token read refreshes.
        host.Portal.ServeTokens(access: "a1", refresh: "r1", expiresIn: 10);
        host.Portal.OnJson(HttpMethod.Post, "/api/v1/auth/refresh", _ => new { accessToken = "a2", expiresIn = 3600 });
        var tokens = host.Get<ITokenManager>();
        var extension = Guid.NewGuid();
        Assert.True(await tokens.AuthenticateExtensionAsync(extension, "201", "pbx.test", "secret"));

        Assert.Equal("a2", await tokens.GetExtensionTokenAsync(extension));
        Assert.Contains("\"refreshToken\":\"r1\"", host.Portal.Requests.Last().Body);
        // The refresh answer carries no refresh token, so the original "r1" is kept.
        Assert.Equal("r1", (await tokens.GetExtensionContextAsync(extension))?.RefreshToken);
    }

    [Fact]
    public async Task RefusedRefreshAndWrongPasswordLeaveNoToken()
    {
        using var host = new SharedHost();
        // A zero lifetime forces a refresh on first read, and that refresh is refused with 401.
        host.Portal.ServeTokens(expiresIn: 0);
        host.Portal.On(HttpMethod.Post, "/api/v1/auth/refresh", (_, _) => new HttpResponseMessage(HttpStatusCode.Unauthorized));
        var tokens = host.Get<ITokenManager>();
        TokenRefreshFailedEventArgs? failed = null;
        tokens.TokenRefreshFailed += (_, e) => failed = e;
        var extension = Guid.NewGuid();
        await tokens.AuthenticateExtensionAsync(extension, "201", "pbx.test", "secret");

        Assert.Null(await tokens.GetExtensionTokenAsync(extension));
        Assert.Equal(extension, failed?.ExtensionId);

        // Added ahead of the earlier token route, so every later login is refused.
        host.Portal.On(HttpMethod.Post, "/api/v1/auth/token", (_, _) => new HttpResponseMessage(HttpStatusCode.Unauthorized));
        var other = Guid.NewGuid();
        Assert.False(await tokens.AuthenticateExtensionAsync(other, "202", "pbx.test", "wrong"));
        Assert.False(await tokens.IsExtensionAuthenticatedAsync(other));
    }

    [Fact]
    public async Task RejectedTokenIsReplacedFromTheAccountCredentials()
    {
        using var host = new SharedHost();
        var account = await host.Get<ISipAccountService>().CreateAccountAsync(new CreateSipAccountRequest
        {
            AccountName = "Office", Username = "201", Password = "secret", Domain = "pbx.test", ProxyPort = 443
        });
        await host.SignInAsync(account.Id);
        // The contacts route accepts only the bearer token "fresh", while sign-in issued "a1".
        host.Portal.On(HttpMethod.Get, "/api/v1/contacts", (r, _) => r.Headers.Authorization?.Parameter == "fresh"
            ? FakePortal.Json(new { contacts = Array.Empty<object>() })
            : new HttpResponseMessage(HttpStatusCode.Unauthorized));
        // Served after sign-in, so only the repeated login after the 401 receives "fresh".
        host.Portal.ServeTokens(access: "fresh");

        var contacts = await host.Get<IApiClient>().GetContactsAsync(account.Id);
        Assert.NotNull(contacts);
        Assert.Equal("fresh", await host.Get<ITokenManager>().GetExtensionTokenAsync(account.Id));
    }
}
