using System.Globalization;
using Microsoft.Maui.Controls;

namespace Softphone.Mobile.Core.Converters;

/// <summary>
/// True when a count is above a threshold: above 0 without a parameter, above N with the
/// parameter "&gt;N" (e.g. "&gt;1" shows an account picker only when there is more than one
/// account). A value that is not a number counts as 0.
/// </summary>
public class CountToBoolConverter : IValueConverter
{
    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        var count = value is int n ? n : 0;
        var threshold = 0;
        if (parameter is string text && text.StartsWith('>'))
            threshold = int.Parse(text.AsSpan(1), CultureInfo.InvariantCulture);
        return count > threshold;
    }

    public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        throw new NotSupportedException();
    }
}
