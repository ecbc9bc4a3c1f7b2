// Stands in for the phone's own address book (the platform contact store a mobile head hands in
// as IContactsService and IPlatformContactService): a list in memory that can be read and added to.
using Softphone.Mobile.Core.Models;
using Softphone.Mobile.Core.Services;
using Contact = Softphone.Mobile.Core.Models.Contact;

namespace Softphone.Tests.MobileCore;

/// <summary>
/// One Contacts list serves both interfaces, so a contact added through AddContactAsync comes back
/// from the next GetAllContactsAsync.
/// </summary>
public sealed class HandsetContacts : IContactsService, IPlatformContactService
{
    public List<Contact> Contacts { get; } = new();

    /// <summary>
    /// Ids come from the list size before adding: on an empty list the first call gives Id
    /// "1_&lt;number&gt;" and platform id "1". Adding an existing object again, as a test does,
    /// pushes later ids one above the count of distinct contacts.
    /// </summary>
    public void Add(string name, string number) => Contacts.Add(new Contact
    {
        Id = $"{Contacts.Count + 1}_{number}",
        PlatformContactId = (Contacts.Count + 1).ToString(),
        DisplayName = name,
        PhoneNumber = number,
        PhoneType = ContactPhoneType.Mobile
    });

    public Task<bool> HasPermissionAsync() => Task.FromResult(true);
    /// <summary>
    /// Hands out a copy, so a caller that changes its result leaves the address book as it was.
    /// </summary>
    public Task<IEnumerable<Contact>> GetAllContactsAsync() => Task.FromResult<IEnumerable<Contact>>(Contacts.ToList());

    /// <summary>
    /// Writes are reported as supported, and AddContactAsync always reports success.
    /// </summary>
    public bool SupportsContactWrite => true;
    public Task<bool> AddContactAsync(string displayName, string phoneNumber)
    {
        Add(displayName, phoneNumber);
        return Task.FromResult(true);
    }

    public bool SupportsOrganizationData => false;
    public bool SupportsThumbnails => false;
    /// <summary>
    /// Change tracking is reported as unsupported, in line with the two members below that throw
    /// NotSupportedException when called.
    /// </summary>
    public bool SupportsChangeTracking => false;
    public Task<string?> GetContactOrganizationAsync(string contactId) => Task.FromResult<string?>(null);
    public Task<IReadOnlyDictionary<string, string>> GetAllContactOrganizationsAsync() =>
        Task.FromResult<IReadOnlyDictionary<string, string>>(new Dictionary<string, string>());
    /// <summary>
    /// There is no fast lookup: every number gives null.
    /// </summary>
    public Task<ContactLookupResult?> FastLookupByPhoneNumberAsync(string phoneNumber) => Task.FromResult<ContactLookupResult?>(null);
    public Task<byte[]?> GetContactThumbnailAsync(string contactId) => Task.FromResult<byte[]?>(null);
    public Task<ContactSyncDelta> GetContactChangesAsync(string? syncToken, CancellationToken ct = default) => throw new NotSupportedException();
    public IDisposable RegisterChangeObserver(Action onChanged) => throw new NotSupportedException();
}
