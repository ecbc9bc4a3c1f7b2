using System.Globalization;

namespace Softphone.Desktop.Converters;

/// <summary>
/// Converts a boolean value to one of two colors. The XAML binds a "True,False" color string
/// via ConverterParameter. Values are parsed as hex colors; anything that cannot be parsed
/// falls back to gray.
/// </summary>
public class BoolToColorConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object? parameter, CultureInfo culture)
    {
        if (value is not bool boolValue || parameter is not string colorParam)
        {
            return Microsoft.Maui.Graphics.Colors.Gray;
        }

        // There are no escape rules, so a value with a comma in it gives more than two parts and
        // falls back to gray.
        var parts = colorParam.Split(',');
        if (parts.Length != 2)
        {
            return Microsoft.Maui.Graphics.Colors.Gray;
        }

        try
        {
            var raw = boolValue ? parts[0] : parts[1];
            // FromArgb throws on text it cannot parse, and the catch below turns that into gray.
            // Surrounding spaces are not trimmed.
            return Microsoft.Maui.Graphics.Color.FromArgb(raw);
        }
        catch
        {
            return Microsoft.Maui.Graphics.Colors.Gray;
        }
    }

    public object ConvertBack(object value, Type targetType, object? parameter, CultureInfo culture)
        => throw new NotSupportedException();
}
