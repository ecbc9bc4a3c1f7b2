/*
 * Maps a CallState to the status text a call screen binds to. Anything that is not a CallState,
 * null included, yields an empty string, so a binding to a missing call shows no status.
 */
using Microsoft.Maui.Controls;
using DataModels.ApiModels.SoftPhone;

namespace Softphone.Shared.Converters;

/// <summary>
/// Gives the status line shown for a call's state.
/// </summary>
public class CallStateToStringConverter : IValueConverter
{
    public object? Convert(object? value, Type targetType, object? parameter, System.Globalization.CultureInfo culture)
    {
        if (value is not CallState state)
            return string.Empty;

        // Idle also gives an empty string, so a line with no call shows nothing. A value with no
        // arm here, such as an undefined numeric cast of the enum, falls back to its ToString
        // text.
        return state switch
        {
            CallState.Idle => string.Empty,
            CallState.Initiating => "Calling...",
            CallState.Ringing => "Ringing...",
            CallState.Connecting => "Connecting...",
            CallState.Connected => "Connected",
            CallState.OnHold => "On Hold",
            CallState.Transferring => "Transferring...",
            CallState.Ending => "Ending...",
            CallState.Ended => "Call Ended",
            CallState.Failed => "Call Failed",
            _ => state.ToString()
        };
    }

    public object? ConvertBack(object? value, Type targetType, object? parameter, System.Globalization.CultureInfo culture)
    {
        // The conversion is one-way; a two-way binding that writes back throws here.
        throw new NotSupportedException();
    }
}
