namespace Softphone.Shared.Data.Entities;

/// <summary>A shared address book (directory) the user can see (table "AddressBooks").</summary>
public class CachedAddressBook
{
    public Guid DirectoryId { get; set; }
    public string Name { get; set; } = string.Empty;
    public string DirectoryType { get; set; } = string.Empty;
    public Guid PhoneSystemId { get; set; }
    public string PhoneSystemName { get; set; } = string.Empty;
    /// <summary>The extension whose token granted access to this book.</summary>
    public Guid GrantingExtensionId { get; set; }
    public DateTime LastSynced { get; set; }
}

/// <summary>An entry of a shared address book (table "AddressBookContacts", key DirectoryId + EntryId).</summary>
public class CachedAddressBookContact
{
    public Guid DirectoryId { get; set; }
    public Guid EntryId { get; set; }
    public string EntryType { get; set; } = string.Empty;
    public string Name { get; set; } = string.Empty;
    public string Number { get; set; } = string.Empty;
    public Guid PhoneSystemId { get; set; }
    public string DirectoryName { get; set; } = string.Empty;
    public DateTime LastSynced { get; set; }
}
