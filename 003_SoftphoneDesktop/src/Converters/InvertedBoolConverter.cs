using System.Globalization;

namespace Softphone.Desktop.Converters;

/// <summary>
/// Inverts a boolean value: true becomes false, false becomes true.
/// Use when the UI bindings demand a logically-inverted form of a bool property.
/// </summary>
public class InvertedBoolConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object? parameter, CultureInfo culture)
    {
        if (value is bool boolValue)
        {
            return !boolValue;
        }

        // A null or non-bool value counts as false, so its inverse is true.
        return true;
    }

    public object ConvertBack(object value, Type targetType, object? parameter, CultureInfo culture)
    {
        if (value is bool boolValue)
        {
            return !boolValue;
        }

        // A non-bool value coming back from the target becomes false in the source.
        return false;
    }
}
