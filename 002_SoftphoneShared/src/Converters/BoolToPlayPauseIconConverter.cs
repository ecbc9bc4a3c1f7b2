using Microsoft.Maui.Controls;

namespace Softphone.Shared.Converters;

/// <summary>
/// Gives the pause icon while playing (true) and the play icon otherwise.
/// </summary>
public class BoolToPlayPauseIconConverter : IValueConverter
{
    public object? Convert(object? value, Type targetType, object? parameter, System.Globalization.CultureInfo culture)
    {
        return value is true ? "icon_pause" : "icon_play";
    }

    public object? ConvertBack(object? value, Type targetType, object? parameter, System.Globalization.CultureInfo culture)
    {
        throw new NotSupportedException();
    }
}
