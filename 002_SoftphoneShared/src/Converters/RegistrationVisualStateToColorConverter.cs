/*
 * Maps a SipRegistrationVisualState to a Color for status indicators. Ok and Idle share one color,
 * while Connecting and Problem each have their own. Undefined enum values, null and non-enum input
 * all get the same color as Ok, so an unset state looks healthy.
 */
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using DataModels.Enums;

namespace Softphone.Shared.Converters;

/// <summary>
/// Converts SipRegistrationVisualState enum values to Color for visual status indicators.
/// </summary>
public class RegistrationVisualStateToColorConverter : IValueConverter
{
    public object? Convert(object? value, Type targetType, object? parameter, System.Globalization.CultureInfo culture)
    {
        if (value is SipRegistrationVisualState visualState)
        {
            return visualState switch
            {
                SipRegistrationVisualState.Ok => Color.FromArgb("#10B981"),      // Green
                SipRegistrationVisualState.Idle => Color.FromArgb("#10B981"),        // Green
                SipRegistrationVisualState.Connecting => Color.FromArgb("#F59E0B"),  // Amber
                SipRegistrationVisualState.Problem => Color.FromArgb("#EF4444"),      // Red
                _ => Color.FromArgb("#10B981") // Default green
            };
        }
        return Color.FromArgb("#10B981"); // Default green
    }

    public object? ConvertBack(object? value, Type targetType, object? parameter, System.Globalization.CultureInfo culture)
    {
        // Only one-way bindings are supported; converting a color back throws.
        throw new NotSupportedException();
    }
}
