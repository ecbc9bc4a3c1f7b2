/*
 * Returns true when the bound value is a string with at least one non-whitespace character; null,
 * non-strings, "" and "   " give false.
 */
using Microsoft.Maui.Controls;

namespace Softphone.Shared.Converters;

public class StringNotNullOrEmptyConverter : IValueConverter
{
    public object? Convert(object? value, Type targetType, object? parameter, System.Globalization.CultureInfo culture)
    {
        return !string.IsNullOrWhiteSpace(value as string);
    }

    public object? ConvertBack(object? value, Type targetType, object? parameter, System.Globalization.CultureInfo culture)
    {
        throw new NotSupportedException();
    }
}
