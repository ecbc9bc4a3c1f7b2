using System.Globalization;

namespace Softphone.Desktop.Converters;

/// <summary>
/// Converts a boolean value to one of two string variants. The XAML binds a "True,False"
/// string pair via ConverterParameter, e.g. ConverterParameter="Connected,Disconnected".
/// Returns the empty string when the binding value is not a bool or the parameter is malformed.
/// </summary>
public class BoolToStringConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object? parameter, CultureInfo culture)
    {
        if (value is not bool boolValue || parameter is not string param)
        {
            return string.Empty;
        }

        // Commas cannot appear inside either label. "A,B,C" is malformed and produces an empty
        // string.
        var parts = param.Split(',');
        if (parts.Length != 2)
        {
            return string.Empty;
        }

        return boolValue ? parts[0] : parts[1];
    }

    public object ConvertBack(object value, Type targetType, object? parameter, CultureInfo culture)
        => throw new NotSupportedException();
}
