namespace Softphone.Mobile.Core.Services;

public partial class ContactNameResolver
{
    /// <summary>
    /// The map keys and the looked-up numbers go through the same normalization as the device
    /// contact search (<see cref="ContactsService.NormalizePhoneNumber"/>), so a caller's
    /// "+44 7700 900123" finds a contact saved as "07700 900123".
    /// </summary>
    public string NormalizeNumber(string? number) => ContactsService.NormalizePhoneNumber(number);
}
