using System.Globalization;

namespace Softphone.Desktop.Converters;

/// <summary>
/// Maps the parent surface's CanDrop boolean to a Border.Stroke color. When CanDrop is true
/// the canvas is a valid drop target for the in-flight drag — paint the AccentPrimary token
/// to indicate the drop affordance. When false, leave the standard surface border in place.
/// </summary>
public sealed class DropTargetStrokeConverter : IValueConverter
{
    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        var suffix = value is bool b && b ? "AccentPrimary" : "BorderSubtle";
        var current = Microsoft.Maui.Controls.Application.Current;
        var isDark = current?.RequestedTheme == Microsoft.Maui.ApplicationModel.AppTheme.Dark;
        // Dark themes look up the key with "Dark" appended, for example "AccentPrimaryDark". The
        // key must exist in the application resources.
        var themedKey = isDark ? suffix + "Dark" : suffix;

        if (current?.Resources.TryGetValue(themedKey, out var stroke) == true &&
            stroke is Microsoft.Maui.Graphics.Color color)
        {
            return color;
        }

        // Gray is also returned when there is no Application yet or when the resource is not a
        // Color.
        return Microsoft.Maui.Graphics.Colors.Gray;
    }

    public object ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        throw new NotSupportedException();
    }
}
