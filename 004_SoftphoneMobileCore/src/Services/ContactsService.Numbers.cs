namespace Softphone.Mobile.Core.Services;

public partial class ContactsService
{
    /// <summary>
    /// Reduces a phone number to the digits that identify it, so differently written forms of
    /// one number compare equal: formatting goes, a US/UK/Australian country code, an
    /// international "00" or a national leading "0" is dropped, and at most the last 10 digits
    /// are kept. "+44 7700 900123", "0044 7700 900123" and "07700 900123" all give "7700900123".
    /// Null or empty input gives "".
    /// </summary>
    internal static string NormalizePhoneNumber(string? phoneNumber)
    {
        if (string.IsNullOrEmpty(phoneNumber))
            return "";

        var digitsOnly = new string(phoneNumber.Where(char.IsDigit).ToArray());

        if (digitsOnly.StartsWith("1") && digitsOnly.Length == 11)
            digitsOnly = digitsOnly.Substring(1); // US/Canada country code
        else if (digitsOnly.StartsWith("44") && digitsOnly.Length > 10)
            digitsOnly = digitsOnly.Substring(2); // UK country code
        else if (digitsOnly.StartsWith("61") && digitsOnly.Length > 10)
            digitsOnly = digitsOnly.Substring(2); // Australia country code
        else if (digitsOnly.StartsWith("00"))
            digitsOnly = digitsOnly.Substring(2); // International prefix 00
        else if (digitsOnly.StartsWith("0") && digitsOnly.Length > 10)
            digitsOnly = digitsOnly.Substring(1); // National leading 0

        return digitsOnly.Length > 10 ? digitsOnly.Substring(digitsOnly.Length - 10) : digitsOnly;
    }
}
