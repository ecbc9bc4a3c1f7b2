using Contact = Softphone.Mobile.Core.Models.Contact;

namespace Softphone.Mobile.Core.Services;

/// <summary>
/// Result of FastLookupByPhoneNumberAsync. Nothing here sets the properties, so they may be null.
/// </summary>
public class ContactLookupResult
{
    public string DisplayName { get; set; }
    public string PhoneNumber { get; set; }
    public string Organization { get; set; }
}

/// <summary>
/// Represents the set of added / updated / deleted contacts since the last successful sync.
/// </summary>
public class ContactSyncDelta
{
    /// <summary>Contacts that were added or changed since the supplied sync token.</summary>
    public List<Contact> AddedOrUpdated { get; init; } = new();
    /// <summary>Platform contact IDs that were deleted since the supplied sync token.</summary>
    public List<string> DeletedPlatformContactIds { get; init; } = new();
    /// <summary>Opaque token to persist; pass to the next call to get only newer changes.</summary>
    public string? NextSyncToken { get; init; }
    /// <summary>True when the client had no usable token and performed a full read.</summary>
    public bool IsFullResync { get; init; }
}

/// <summary>
/// Platform-specific enhanced contact service for organization data
/// </summary>
public interface IPlatformContactService
{
    /// <summary>
    /// Looks up the organization for a single platform contact id, or null when there is none.
    /// </summary>
    Task<string?> GetContactOrganizationAsync(string contactId);
    /// <summary>
    /// Keys are platform contact ids, matched against MAUI contact Id in ContactsService.
    /// </summary>
    Task<IReadOnlyDictionary<string, string>> GetAllContactOrganizationsAsync();
    /// <summary>
    /// When false, ContactsService skips GetAllContactOrganizationsAsync entirely.
    /// </summary>
    bool SupportsOrganizationData { get; }

    /// <summary>Fast native lookup of a contact by phone number.</summary>
    Task<ContactLookupResult?> FastLookupByPhoneNumberAsync(string phoneNumber);

    /// <summary>True when the platform can return contact photos.</summary>
    bool SupportsThumbnails { get; }
    /// <summary>Returns raw photo bytes for a contact, or null if no photo / not supported.</summary>
    Task<byte[]?> GetContactThumbnailAsync(string contactId);

    /// <summary>
    /// True when the platform supports incremental change tracking.
    /// </summary>
    bool SupportsChangeTracking { get; }
    /// <summary>
    /// Returns contacts added or updated since <paramref name="syncToken"/>.
    /// Pass <c>null</c> for a full initial read; the returned delta contains the
    /// token to persist for the next call.
    /// </summary>
    Task<ContactSyncDelta> GetContactChangesAsync(string? syncToken, CancellationToken ct = default);

    /// <summary>
    /// Registers a callback that is invoked whenever ANY contact in the device
    /// address book changes (add / update / delete).  The caller is responsible
    /// for running an incremental delta fetch when the event fires.
    /// The returned <see cref="IDisposable"/> must be disposed to unregister the callback.
    /// </summary>
    IDisposable RegisterChangeObserver(Action onChanged);

    /// <summary>
    /// True when the platform supports writing a new contact. False by default.
    /// </summary>
    bool SupportsContactWrite => false;

    /// <summary>
    /// Opens the native contact-add UI pre-filled with the given name and phone number.
    /// Returns false by default.
    /// </summary>
    Task<bool> AddContactAsync(string displayName, string phoneNumber) => Task.FromResult(false);
}
