/*
 * Tests the CRM service against a portal host. For a connected extension, a phone search finds the
 * caller, and the contact's CRM URL opens in the recording browser. An unknown number finds
 * nothing. An extension then connects through the browser sign-in, passes a connection test and
 * disconnects, and an unknown provider is refused.
 */
using Softphone.Shared.Services.Interfaces;
using BrowserLaunchMode = Softphone.Shared.Services.Interfaces.BrowserLaunchMode;

namespace Softphone.Tests.Portal;

public class CrmPortalTests
{
    private static readonly Guid Alice = Guid.Parse("22222222-0000-0000-0000-000000000101");

    [Fact]
    public async Task ScreenPopFindsTheCallerAndOpenInCrmOpensTheirRecord()
    {
        await using var portal = await PortalHost.StartAsync();
        // Alice's extension is connected to the CRM.
        Assert.True(await portal.Get<ITokenManager>().AuthenticateExtensionAsync(Alice, "101", "pbx.example.test", "secret101"));
        var crm = portal.Get<ICrmService>();

        // The number is given with a space, yet it must still match exactly one contact.
        var contact = Assert.Single(await crm.SearchContactsByPhoneAsync(Alice, "07700 900123"));
        Assert.Equal("Priya Patel", contact.DisplayName);

        await portal.Browser.OpenAsync(contact.CrmUrl!, BrowserLaunchMode.External);
        Assert.Contains("Priya Patel", portal.Browser.LastPage);

        // A number the CRM does not know pops nothing.
        Assert.Empty(await crm.SearchContactsByPhoneAsync(Alice, "01632 960999"));
    }

    [Fact]
    public async Task CrmConnectsTestsAndDisconnects()
    {
        await using var portal = await PortalHost.StartAsync();
        var extension = await portal.SignInExtensionAsync();
        var crm = portal.Get<ICrmService>();
        // A freshly signed-in extension starts disconnected, and the status object itself must not
        // be null.
        Assert.False((await crm.GetCrmStatusAsync(extension))!.IsConnected);

        // The sign-in page opens in the browser, which completes the CRM's consent.
        await crm.ConnectToCrmAsync(extension, "hubspot");
        // Exactly one URL is opened, on this host's authorize path. The recording browser fetches
        // it, which completes consent, so the status reads connected right after.
        Assert.StartsWith(portal.BaseUrl + "/crm-provider/hubspot/oauth/authorize", Assert.Single(portal.Browser.Opened));
        var status = await crm.GetCrmStatusAsync(extension);
        Assert.Equal((true, "hubspot"), (status!.IsConnected, status.Provider));
        Assert.True(await crm.TestConnectionAsync(extension));

        await crm.DisconnectFromCrmAsync(extension);
        Assert.False(await crm.TestConnectionAsync(extension));

        // A CRM the portal does not offer is refused and nothing opens.
        await Assert.ThrowsAnyAsync<Exception>(() => crm.ConnectToCrmAsync(extension, "nosuchcrm"));
        // The count is still one, so the refused provider opened no page.
        Assert.Single(portal.Browser.Opened);
    }
}
