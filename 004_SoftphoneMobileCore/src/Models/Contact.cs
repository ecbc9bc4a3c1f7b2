namespace Softphone.Mobile.Core.Models;

/// <summary>
/// One phone number of a contact in the device address book. A contact with several numbers
/// gives one Contact per number, all sharing the same PlatformContactId.
/// </summary>
public class Contact
{
    public string Id { get; set; } = string.Empty;

    /// <summary>
    /// The platform address book's own id for the contact.
    /// </summary>
    public string? PlatformContactId { get; set; }

    public string DisplayName { get; set; } = string.Empty;
    public string GivenName { get; set; } = string.Empty;
    public string FamilyName { get; set; } = string.Empty;
    public string PhoneNumber { get; set; } = string.Empty;
    public string? Email { get; set; }
    public string? Company { get; set; }
    public ContactPhoneType PhoneType { get; set; }
}
