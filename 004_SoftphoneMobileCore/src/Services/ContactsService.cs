/*
 * Reads the device address book through the MAUI contacts API and turns it into the app's flat
 * Contact list. It merges in organization names from the injected platform service when that
 * service supports them. GetAllContactsAsync only checks the read permission and never requests
 * it, so a caller needs RequestPermissionAsync first to get any results.
 * FindContactByPhoneNumberAsync builds on that full read and scans it for a matching number.
 */
using Microsoft.Extensions.Logging;
using Microsoft.Maui.ApplicationModel.Communication;
using Softphone.Mobile.Core.Models;
using Contact = Softphone.Mobile.Core.Models.Contact;
using MauiContacts = Microsoft.Maui.ApplicationModel.Communication.Contacts;
using MauiContact = Microsoft.Maui.ApplicationModel.Communication.Contact;
namespace Softphone.Mobile.Core.Services;

public partial class ContactsService : IContactsService
{
    /// <summary>
    /// Supplies the bulk contact-ID-to-organization map; it is only queried when
    /// SupportsOrganizationData is true.
    /// </summary>
    private readonly IPlatformContactService _platformContactService;

    public ContactsService(IPlatformContactService platformContactService)
    {
        _platformContactService = platformContactService;
    }

    public async Task<bool> HasPermissionAsync()
    {
        var status = await Permissions.CheckStatusAsync<Permissions.ContactsRead>();
        return status == PermissionStatus.Granted;
    }

    public async Task<bool> RequestPermissionAsync()
    {
        var status = await Permissions.RequestAsync<Permissions.ContactsRead>();
        return status == PermissionStatus.Granted;
    }

    public async Task<IEnumerable<Contact>> GetAllContactsAsync()
    {
        try
        {
            if (!await HasPermissionAsync())
            {
                // Without permission the result is an empty list rather than an exception, so
                // callers cannot tell "denied" from "no contacts".
                return new List<Contact>();
            }

            var maunContacts = await MauiContacts.Default.GetAllAsync();
            
            // Organization retrieval with platform-specific bulk method
            IReadOnlyDictionary<string, string> allOrganizations;
            if (_platformContactService.SupportsOrganizationData)
            {
                allOrganizations = await _platformContactService.GetAllContactOrganizationsAsync();
            }
            else
            {
                // With no organization data every record gets a null Company, and GetDisplayName
                // skips its company fallback.
                allOrganizations = new Dictionary<string, string>(); // Empty dictionary if not supported
            }
            
            var contacts = new List<Contact>();

            foreach (var contact in maunContacts)
            {
                // Get organization info from bulk lookup
                var organization = !string.IsNullOrEmpty(contact.Id) && allOrganizations.TryGetValue(contact.Id, out var org) ? org : null;
                
                // Determine display name
                var displayName = GetDisplayName(contact, organization);
                
                // Create one contact record per phone number
                if (contact.Phones?.Any() == true)
                {
                    // Copy the phone list for indexed iteration
                    var phonesList = contact.Phones.ToList();
                    // Dedup is per contact and exact (ordinal), so "555 1234" and "5551234" both
                    // survive as separate records.
                    var seenNumbers = new HashSet<string>(StringComparer.Ordinal); // dedup by phone number
                    for (int i = 0; i < phonesList.Count; i++)
                    {
                        var phone = phonesList[i];
                        // A null number becomes "", so two null numbers on one contact collapse
                        // into a single record.
                        var normalizedNum = phone.PhoneNumber ?? "";
                        // i still counts skipped duplicates, so with phones ["555", "555", "777"]
                        // the record for "777" gets index 2 and is typed Work, not Home.
                        if (!seenNumbers.Add(normalizedNum))
                            continue; // skip duplicate phone number on same contact
                        // The Id joins the platform ID and number, e.g. contact "c1" with "555"
                        // gives "c1_555"; with a null contact Id it becomes "_555".
                        contacts.Add(new Contact
                        {
                            Id = $"{contact.Id}_{normalizedNum}", // Unique ID per phone
                            PlatformContactId = contact.Id,
                            DisplayName = displayName,
                            GivenName = contact.GivenName ?? "",
                            FamilyName = contact.FamilyName ?? "",
                            PhoneNumber = normalizedNum,
                            Email = contact.Emails?.FirstOrDefault()?.EmailAddress,
                            Company = organization,
                            PhoneType = DeterminePhoneType(phone, i)
                        });
                    }
                }
                else
                {
                    // Contact with no phone numbers
                    contacts.Add(new Contact
                    {
                        Id = contact.Id ?? Guid.NewGuid().ToString(),
                        PlatformContactId = contact.Id,
                        DisplayName = displayName,
                        GivenName = contact.GivenName ?? "",
                        FamilyName = contact.FamilyName ?? "",
                        PhoneNumber = "",
                        Email = contact.Emails?.FirstOrDefault()?.EmailAddress,
                        Company = organization,
                        PhoneType = ContactPhoneType.Other
                    });
                }
            }

            // OrderBy is deferred and stable, so sorting runs when the caller enumerates, and
            // records sharing a display name keep their phone order.
            var sortedContacts = contacts.OrderBy(c => c.DisplayName);
                
            return sortedContacts;
        }
        catch (Exception)
        {
            // Any failure, including in the platform organization lookup, yields an empty list
            // with nothing logged.
            return new List<Contact>();
        }
    }

    public async Task<Contact?> FindContactByPhoneNumberAsync(string phoneNumber)
    {
        // Returns early, so a null or empty number never triggers a full address-book read.
        if (string.IsNullOrEmpty(phoneNumber))
            return null;

        try
        {
            // Reloads and rebuilds the whole contact list on every lookup, and returns null when
            // permission is missing because that list is then empty.
            var contacts = await GetAllContactsAsync();
            var normalizedNumber = NormalizePhoneNumber(phoneNumber);
            
            // Both sides pass through the same NormalizePhoneNumber, and the first match in
            // display-name order wins when several records share a number.
            return contacts.FirstOrDefault(c => NormalizePhoneNumber(c.PhoneNumber) == normalizedNumber);
        }
        catch
        {
            return null;
        }
    }

    /// <summary>
    /// The fallback order is platform display name, then given and family name joined by a space,
    /// then company, then name prefix, then "Unknown Contact". For example, a given name "Ann" with
    /// no family name gives "Ann". Name parts are tested with IsNullOrEmpty, so a whitespace-only
    /// given name counts as present, while company and prefix must contain non-whitespace.
    /// </summary>
    private static string GetDisplayName(MauiContact contact, string? company)
    {
        // Prefer the platform display name first
        if (!string.IsNullOrEmpty(contact.DisplayName))
            return contact.DisplayName;
        
        var nameParts = new List<string>();
        
        if (!string.IsNullOrEmpty(contact.GivenName))
            nameParts.Add(contact.GivenName);
        
        if (!string.IsNullOrEmpty(contact.FamilyName))
            nameParts.Add(contact.FamilyName);
        
        if (nameParts.Any())
            return string.Join(" ", nameParts);
            
        // For contacts without structured name, use company if available
        if (!string.IsNullOrWhiteSpace(company))
            return company;
            
        // Fallback: use the name prefix
        if (!string.IsNullOrWhiteSpace(contact.NamePrefix))
            return contact.NamePrefix;
            
        return "Unknown Contact";
    }

    /// <summary>
    /// The type depends only on the phone's position in the contact's list: 0 is Mobile, 1 is Home,
    /// 2 is Work, and anything later is Other.
    /// </summary>
    private ContactPhoneType DeterminePhoneType(ContactPhone phone, int index)
    {
        // Since MAUI doesn't provide phone type directly, we'll use basic logic
        return index switch
        {
            0 => ContactPhoneType.Mobile,    // First number is usually mobile
            1 => ContactPhoneType.Home,      // Second number might be home
            2 => ContactPhoneType.Work,      // Third number might be work
            _ => ContactPhoneType.Other
        };
    }

    /// <summary>
    /// Matches the lowercased ToString() of the value against known synonyms. Null and any
    /// unrecognized text both map to Mobile, and Fax is only reachable here.
    /// </summary>
    private ContactPhoneType MapPhoneType(object phoneType)
    {
        if (phoneType == null)
            return ContactPhoneType.Mobile;

        var typeString = phoneType.ToString()?.ToLower() ?? "";
        
        return typeString switch
        {
            "mobile" or "cell" or "cellular" => ContactPhoneType.Mobile,
            "home" => ContactPhoneType.Home,
            "work" or "business" => ContactPhoneType.Work,
            "fax" or "facsimile" => ContactPhoneType.Fax,
            "other" => ContactPhoneType.Other,
            _ => ContactPhoneType.Mobile // Default to mobile if unknown
        };
    }
}
