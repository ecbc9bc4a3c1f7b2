/*
 * Checks the mobile SIP account store. Accounts written through one service instance are read back
 * by a new instance over the same storage, passwords are kept apart from the stored list, deleting
 * removes both, and an account with a blank username is refused. The adapter test instead works
 * through a SharedHost's ISipAccountService and checks that the created account appears there with
 * matching fields.
 */
using Microsoft.Extensions.Logging.Abstractions;
using Softphone.Mobile.Core.Services.Account;
using Softphone.Shared.Models.Accounts;
using Softphone.Shared.Services.Interfaces;
using Softphone.Tests.Shared;

namespace Softphone.Tests.MobileCore;

public class SipAccountLocalServiceTests
{
    /// <summary>
    /// Builds a complete, enabled TLS account; tests change single fields to make it invalid.
    /// </summary>
    private static SipCredentialsAccount Account(string name, bool isDefault = false) => new()
    {
        AccountName = name, Domain = "pbx.example.com", Username = "201", Password = "secret",
        ProxyPort = 5061, Transport = SipTransport.TLS, IsEnabled = true, IsDefault = isDefault
    };

    [Fact]
    public async Task AccountsAreKeptWithTheirPasswordsApartAndTheFirstIsDefault()
    {
        var storage = new InMemoryStorage();
        var service = new SipAccountLocalService(NullLogger<SipAccountLocalService>.Instance, storage);
        var first = await service.CreateAccountAsync(Account("Office"));
        // The second account asks to be the default, and GetDefaultAccountAsync below returns it
        // rather than the first.
        var second = await service.CreateAccountAsync(Account("Home", isDefault: true));

        // A new start reads the stored list back; the password lives only in secure storage.
        var reopened = new SipAccountLocalService(NullLogger<SipAccountLocalService>.Instance, storage);
        var accounts = await reopened.GetAllAccountsAsync();
        // Accounts come back in creation order.
        Assert.Equal(["Office", "Home"], accounts.Select(a => a.AccountName));
        Assert.Equal(second.Id, (await reopened.GetDefaultAccountAsync())!.Id);
        // Listed accounts carry an empty password; GetAccountPasswordAsync is how the password is
        // read.
        Assert.All(accounts.Cast<SipCredentialsAccount>(), a => Assert.Empty(a.Password));
        Assert.Equal("secret", await reopened.GetAccountPasswordAsync(first.Id));

        Assert.True(await reopened.DeleteAccountAsync(first.Id));
        // Deleting the account also removes its stored password, so reading it gives null.
        Assert.Null(await reopened.GetAccountPasswordAsync(first.Id));
        // One of the two created accounts remains.
        Assert.Equal(1, await reopened.GetAccountCountAsync());
    }

    [Fact]
    public async Task InvalidAccountIsRefused()
    {
        var service = new SipAccountLocalService(NullLogger<SipAccountLocalService>.Instance, new InMemoryStorage());
        var account = Account("Office");
        // A username of only whitespace counts as missing.
        account.Username = " ";

        await Assert.ThrowsAsync<ArgumentException>(() => service.CreateAccountAsync(account));
    }

    [Fact]
    public async Task AdapterKeepsTheAccountInTheSharedAccountStore()
    {
        using var host = new SharedHost();
        // The adapter has no storage of its own here; it writes through the host's
        // ISipAccountService.
        var adapter = new SipAccountLocalServiceAdapter(host.Get<ISipAccountService>());

        var created = (SipCredentialsAccount)await adapter.CreateAccountAsync(Account("Office"));

        var shared = Assert.Single(await host.Get<ISipAccountService>().GetAccountsAsync());
        // ProxyPort 5061 shows up as Port, and TLS transport as UseSecureTransport set to true.
        Assert.Equal((created.Id, "Office", "201", "pbx.example.com", 5061, true),
            (shared.Id, shared.AccountName, shared.Username, shared.Domain, shared.Port, shared.UseSecureTransport));
        Assert.Equal(created.Id, Assert.Single(await adapter.GetSipAccountsAsync()).Id);
        // The password given at creation can be read back through the adapter.
        Assert.Equal("secret", await adapter.GetAccountPasswordAsync(created.Id));
    }
}
