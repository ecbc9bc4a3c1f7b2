using Softphone.Mobile.Core.Models;
using Contact = Softphone.Mobile.Core.Models.Contact;

namespace Softphone.Mobile.Core.Services;

/// <summary>
/// Reads the device address book.
/// </summary>
public interface IContactsService
{
    Task<bool> HasPermissionAsync();

    /// <summary>
    /// One <see cref="Contact"/> per phone number, sorted by display name.
    /// </summary>
    Task<IEnumerable<Contact>> GetAllContactsAsync();
}
