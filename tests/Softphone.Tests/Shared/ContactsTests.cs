/*
 * Tests ContactsService and the shared address book service against the fake portal.
 * SyncedContactsAsync signs in first, because the API clients need a token. It then registers the
 * contacts route and forces a sync that must store both contacts. The tests search that local copy
 * by name, number and email, and match a caller number written in another form. Shared directories
 * are synced from two pages of entries, and a new contact is posted to one of them.
 */
using Softphone.Shared.Services;

namespace Softphone.Tests.Shared;

public class ContactsTests
{
    /// <summary>
    /// These ids are static and reused by every test, but each test builds its own host and
    /// database.
    /// </summary>
    private static readonly Guid Alice = Guid.NewGuid(), Bob = Guid.NewGuid();

    private static async Task<ContactsService> SyncedContactsAsync(SharedHost host)
    {
        await host.SignInAsync();
        // Registered after sign-in; the route only needs to exist before the sync call below.
        host.Portal.OnJson(HttpMethod.Get, "/api/v1/contacts", _ => new
        {
            contacts = new object[]
            {
                new { id = Alice, displayName = "Alice Archer", number = "+1 (415) 555-0100", type = "External", reference = "crm-1", email = "alice@example.test", phoneSystemId = FakePortal.PhoneSystemId },
                new { id = Bob, displayName = "Bob Baker", number = "202", type = "Extension", reference = "202", phoneSystemId = FakePortal.PhoneSystemId }
            }
        });
        var contacts = host.Get<ContactsService>();
        // `forceRefresh` makes the sync call the portal and store both contacts.
        Assert.Equal(2, await contacts.SyncContactsAsync(forceRefresh: true));
        return contacts;
    }

    /// <summary>
    /// The cases are a lower-case name, an extension number and part of an email address; each must
    /// match exactly one contact.
    /// </summary>
    [Theory]
    [InlineData("alice", "Alice Archer")]
    [InlineData("202", "Bob Baker")]
    [InlineData("example.test", "Alice Archer")]
    public async Task SyncedContactsAreFoundBySearch(string query, string expected)
    {
        using var host = new SharedHost();
        var contacts = await SyncedContactsAsync(host);

        Assert.Equal(expected, Assert.Single(await contacts.SearchContactsAsync(query)).DisplayName);
    }

    [Fact]
    public async Task CallerNumberInAnotherFormFindsTheContact()
    {
        using var host = new SharedHost();
        var contacts = await SyncedContactsAsync(host);

        // "14155550100" holds the digits of "+1 (415) 555-0100" without formatting and must still
        // find Alice. An unknown number gives null, and a blank query returns every contact.
        Assert.Equal(Alice, (await contacts.FindContactByPhoneNumberAsync("14155550100"))?.Id);
        Assert.Null(await contacts.FindContactByPhoneNumberAsync("999"));
        Assert.Equal(2, (await contacts.SearchContactsAsync("  ")).Count);
    }

    [Fact]
    public async Task SharedAddressBooksSyncAndTakeNewContacts()
    {
        using var host = new SharedHost();
        var extension = await host.SignInAsync();
        Guid team = Guid.NewGuid(), external = Guid.NewGuid(), created = Guid.NewGuid();
        // Two directories are offered, but only "Team" appears in GetAddressBooksAsync below;
        // "Suppliers" has no entries route, so the portal answers it with 404.
        host.Portal.OnJson(HttpMethod.Get, "/api/directories", _ => new
        {
            directories = new[]
            {
                new { directoryId = team, directoryName = "Team", directoryType = "Internal", phoneSystemId = FakePortal.PhoneSystemId, phoneSystemName = "HQ", extensionId = extension },
                new { directoryId = external, directoryName = "Suppliers", directoryType = "External", phoneSystemId = FakePortal.PhoneSystemId, phoneSystemName = "HQ", extensionId = extension }
            }
        });
        // Page "1" returns Carol and any other page returns Dave; totalPages is 2, so Dave is
        // reached only if the sync asks for the second page.
        host.Portal.OnJson(HttpMethod.Get, $"/api/directories/{team}/entries", r => FakePortal.Query(r, "page") == "1"
            ? new { entries = new object[] { new { id = Guid.NewGuid(), entryType = "StaticContact", name = "Carol", number = "0700" } }, pagination = new { totalPages = 2 } }
            : new { entries = new object[] { new { extensionId = Guid.NewGuid(), entryType = "Extension", name = "Dave", number = "203" } }, pagination = new { totalPages = 2 } });
        // The POST answers with the created entry, whose id the test expects back as EntryId.
        host.Portal.OnJson(HttpMethod.Post, $"/api/directories/{team}/contacts", _ => new { id = created, entryType = "StaticContact", name = "Erin", number = "0800" });
        var books = host.Get<ISharedAddressBookService>();

        Assert.Equal(2, await books.SyncAsync(forceRefresh: true));
        Assert.Equal("Team", Assert.Single(await books.GetAddressBooksAsync()).Name);

        var added = await books.AddContactAsync(team, "Erin", "0800");
        Assert.Equal(created, added?.EntryId);
        // The last recorded request is the POST, and its JSON body must carry the new name.
        Assert.Contains("\"name\":\"Erin\"", host.Portal.Requests.Last().Body);
        // The phone system's contacts hold both synced pages and then the added contact, in that
        // order.
        Assert.Equal(new[] { "Carol", "Dave", "Erin" },
            (await books.GetContactsForPhoneSystemAsync(FakePortal.PhoneSystemId)).Select(c => c.Name));
        // An empty list of directory ids yields no contacts.
        Assert.Empty(await books.GetContactsAsync(Array.Empty<Guid>()));
    }
}
