using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;

namespace Softphone.Shared.Converters;

/// <summary>
/// Colours a call's direction: inbound green, outbound blue, anything else grey. Both
/// CallDirection enums are accepted, by member name.
/// </summary>
public class CallDirectionToColorConverter : IValueConverter
{
    public object? Convert(object? value, Type targetType, object? parameter, System.Globalization.CultureInfo culture)
    {
        return value?.ToString() switch
        {
            "Inbound" => Color.FromArgb("#28A745"),
            "Outbound" => Color.FromArgb("#2C5AA0"),
            _ => Color.FromArgb("#8E8E93")
        };
    }

    public object? ConvertBack(object? value, Type targetType, object? parameter, System.Globalization.CultureInfo culture)
    {
        throw new NotSupportedException();
    }
}
