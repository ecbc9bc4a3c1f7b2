namespace Softphone.Mobile.Core.Services;

public partial class ContactsService
{
    /// <summary>
    /// Reduces a phone number to the digits that identify it, the way the shared contacts
    /// service compares numbers. Null or empty input gives "".
    /// </summary>
    internal static string NormalizePhoneNumber(string? phoneNumber) =>
        Softphone.Shared.Services.ContactsService.NormalizePhoneNumber(phoneNumber ?? "");
}
