namespace Softphone.Mobile.Core.Models;

/// <summary>
/// Kind of a contact's phone number. Stored as its number in the contacts cache.
/// </summary>
public enum ContactPhoneType
{
    Mobile = 0,
    Home = 1,
    Work = 2,
    Fax = 3,
    Other = 4
}
