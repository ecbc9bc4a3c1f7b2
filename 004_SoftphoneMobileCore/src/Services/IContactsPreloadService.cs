using Softphone.Mobile.Core.Models;
using Contact = Softphone.Mobile.Core.Models.Contact;

namespace Softphone.Mobile.Core.Services;

/// <summary>
/// Keeps the device contacts cached so lookups do not read the address book each time.
/// </summary>
public interface IContactsPreloadService
{
    /// <summary>
    /// Reads the contacts from the local cache.
    /// </summary>
    Task<List<Contact>> GetCachedDeviceContactsAsync();

    /// <summary>
    /// The contacts already held in memory, or null when they have not been loaded yet.
    /// </summary>
    IEnumerable<Contact>? GetPreloadedDeviceContacts();
}
