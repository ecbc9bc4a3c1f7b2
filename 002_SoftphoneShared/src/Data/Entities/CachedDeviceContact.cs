namespace Softphone.Shared.Data.Entities;

/// <summary>
/// One phone number of a device (address book) contact, cached locally (table "DeviceContacts",
/// key Id + PhoneNumber).
/// </summary>
public class CachedDeviceContact
{
    public string Id { get; set; } = string.Empty;
    public string DisplayName { get; set; } = string.Empty;
    public string GivenName { get; set; } = string.Empty;
    public string FamilyName { get; set; } = string.Empty;
    public string PhoneNumber { get; set; } = string.Empty;
    public string? Email { get; set; }
    public string? Company { get; set; }
    public int PhoneType { get; set; }
    public string? PlatformContactId { get; set; }
    public DateTime LastSynced { get; set; }
}
