/*
 * Checks directory lookup for the reception extension. Its directory list includes the company
 * directory, and a search there returns one entry with the expected number. The API contact search
 * finds the matching contact, and an empty query returns no contacts.
 */
using Softphone.Shared.Services;
using Softphone.Shared.Services.Interfaces;

namespace Softphone.Tests.Portal;

public class DirectoryPortalTests
{
    private static readonly Guid CompanyContacts = Guid.Parse("55555555-0000-0000-0000-000000000001");

    [Fact]
    public async Task DirectoryAndContactSearchFindTheEntry()
    {
        await using var portal = await PortalHost.StartAsync();
        var extension = await portal.SignInExtensionAsync();

        var directories = portal.Get<IDirectoryService>();
        Assert.Contains(await directories.GetDirectoriesAsync(extension), d => d.DirectoryId == CompanyContacts);
        var found = await directories.SearchDirectoryEntriesAsync(extension, CompanyContacts, "patel");
        // Assert.Single also fails if the search matches more than one entry, so the query must be
        // specific to one seeded entry.
        Assert.Equal("07700900123", Assert.Single(found).Number);

        var api = portal.Get<IApiClient>();
        var contacts = await api.SearchContactsAsync(extension, "patel");
        Assert.Contains(contacts!.Contacts, c => c.DisplayName == "Priya Patel");

        // An empty search finds nothing rather than everything.
        Assert.Empty((await api.SearchContactsAsync(extension, ""))!.Contacts);
    }
}
