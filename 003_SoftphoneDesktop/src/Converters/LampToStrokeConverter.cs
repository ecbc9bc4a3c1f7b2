/*
 * Turns a console lamp state into a stroke color. It picks a semantic token name, adds a Dark
 * suffix when the app runs in the dark theme, and reads that color from application resources.
 */
using System.Globalization;
using Softphone.Shared.Services.OperatorConsole;

namespace Softphone.Desktop.Converters;

/// <summary>
/// Maps a <see cref="ConsoleLamp"/> to the theme-aware stroke <see cref="Color"/> used on a
/// console button's indicator ring — the single point where lamp state becomes brush.
/// </summary>
public sealed class LampToStrokeConverter : IValueConverter
{
    public object Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        // A null or non-lamp binding value is treated as Unknown, which falls to the default arm
        // and yields the subtle border token.
        return Resolve(value is ConsoleLamp lamp ? lamp : ConsoleLamp.Unknown);
    }

    private static Color Resolve(ConsoleLamp lamp)
    {
        string suffix = lamp switch
        {
            ConsoleLamp.Idle => "Success",
            ConsoleLamp.Ringing or ConsoleLamp.Unsubscribed => "Warning",
            ConsoleLamp.Busy => "Danger",
            ConsoleLamp.Unmonitored => "AccentPrimary",
            _ => "BorderSubtle",
        };

        var current = Microsoft.Maui.Controls.Application.Current;
        var themedKey = current?.RequestedTheme == Microsoft.Maui.ApplicationModel.AppTheme.Dark
            ? suffix + "Dark"
            : suffix;

        // A missing resource, or a non-Color value under the key, gives gray. For example, Busy in
        // the dark theme looks up DangerDark.
        return current?.Resources.TryGetValue(themedKey, out var stroke) == true
               && stroke is Color color
                   ? color
                   : Colors.Gray;
    }

    public object ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        throw new NotSupportedException();
    }
}
