using Microsoft.Maui.Controls;

namespace Softphone.Shared.Converters;

/// <summary>
/// Formats a call duration as "m:ss", or "h:mm:ss" from one hour on. Takes a TimeSpan or a
/// number of seconds; null and other values give an empty string.
/// </summary>
public class DurationToStringConverter : IValueConverter
{
    public object? Convert(object? value, Type targetType, object? parameter, System.Globalization.CultureInfo culture)
    {
        TimeSpan? duration = value switch
        {
            TimeSpan span => span,
            int seconds => TimeSpan.FromSeconds(seconds),
            long seconds => TimeSpan.FromSeconds(seconds),
            double seconds => TimeSpan.FromSeconds(seconds),
            _ => null
        };

        if (duration is not { } d)
            return string.Empty;

        return d.TotalHours >= 1
            ? $"{(int)d.TotalHours}:{d.Minutes:D2}:{d.Seconds:D2}"
            : $"{d.Minutes}:{d.Seconds:D2}";
    }

    public object? ConvertBack(object? value, Type targetType, object? parameter, System.Globalization.CultureInfo culture)
    {
        throw new NotSupportedException();
    }
}
