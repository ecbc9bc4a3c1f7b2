using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using DataModels.Enums;

namespace Softphone.Shared.Converters;

/// <summary>
/// Colours an account's SIP registration status: registered green, in progress amber, failed or
/// expired red, anything else (not registered, null) grey.
/// </summary>
public class RegistrationStatusToColorConverter : IValueConverter
{
    public object? Convert(object? value, Type targetType, object? parameter, System.Globalization.CultureInfo culture)
    {
        if (value is SipRegistrationStatus status)
        {
            return status switch
            {
                SipRegistrationStatus.Registered => Color.FromArgb("#10B981"),     // Green
                SipRegistrationStatus.Registering => Color.FromArgb("#F59E0B"),    // Amber
                SipRegistrationStatus.Unregistering => Color.FromArgb("#F59E0B"),  // Amber
                SipRegistrationStatus.Failed => Color.FromArgb("#EF4444"),         // Red
                SipRegistrationStatus.Expired => Color.FromArgb("#EF4444"),        // Red
                _ => Color.FromArgb("#8E8E93")                                     // Grey
            };
        }
        return Color.FromArgb("#8E8E93");
    }

    public object? ConvertBack(object? value, Type targetType, object? parameter, System.Globalization.CultureInfo culture)
    {
        throw new NotSupportedException();
    }
}
