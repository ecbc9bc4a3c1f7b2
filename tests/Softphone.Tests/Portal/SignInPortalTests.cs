using Softphone.Shared.Services.Auth;
using Softphone.Shared.Services.OperatorConsole;

namespace Softphone.Tests.Portal;

public class SignInPortalTests
{
    [Fact]
    public async Task PortalSignInLastsAcrossARestart()
    {
        await using var portal = await PortalHost.StartAsync();
        var auth = portal.Get<IUserAuthService>();
        Assert.Null(await auth.GetAccessTokenAsync());

        await auth.SignInAsync();
        Assert.True(auth.IsSignedIn);
        Assert.Equal("operator@example.test", auth.CurrentUser!.Email);
        Assert.False(auth.IsSessionMemoryOnly);

        // The app starts again over the same storage: the session comes back and the portal takes it.
        await using var restarted = portal.Restart();
        var restored = restarted.Get<IUserAuthService>();
        Assert.False(restored.IsSignedIn);
        Assert.True(await restored.TryRestoreAsync());
        Assert.Equal("operator@example.test", restored.CurrentUser!.Email);
        Assert.NotEmpty(await restarted.Get<IConsoleApiClient>().GetPhoneSystemsAsync());

        // Signing out forgets it: the next start has nothing to restore.
        await restored.SignOutAsync();
        await using var again = restarted.Restart();
        Assert.False(await again.Get<IUserAuthService>().TryRestoreAsync());
    }

    [Fact]
    public async Task ARefusedTokenIsRenewedAndARefusedRenewalSignsOut()
    {
        await using var portal = await PortalHost.StartAsync();
        var auth = portal.Get<IUserAuthService>();
        await auth.SignInAsync();
        var store = portal.Get<OidcTokenStore>();
        var tokens = (await store.LoadAsync())!;

        // A token the portal does not know: the console client's handler refreshes and retries.
        tokens.AccessToken = "at_wrong";
        var console = portal.Get<IConsoleApiClient>();
        Assert.NotEmpty(await console.GetPhoneSystemsAsync());
        Assert.NotEqual("at_wrong", await auth.GetAccessTokenAsync());

        // With the refresh token wrong as well there is no session left.
        tokens = (await store.LoadAsync())!;
        tokens.AccessToken = "at_wrong";
        tokens.RefreshToken = "rt_wrong";
        var refused = await Assert.ThrowsAsync<ConsoleApiException>(() => console.GetPhoneSystemsAsync());
        Assert.Equal(ConsoleApiError.NotSignedIn, refused.Error);
        Assert.False(auth.IsSignedIn);
    }
}
