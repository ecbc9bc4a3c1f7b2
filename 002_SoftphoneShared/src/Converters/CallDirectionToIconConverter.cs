using Microsoft.Maui.Controls;

namespace Softphone.Shared.Converters;

/// <summary>
/// Gives the icon of a call's direction. Both CallDirection enums (DataModels.Enums and the
/// soft-phone API one) are accepted, by member name.
/// </summary>
public class CallDirectionToIconConverter : IValueConverter
{
    public object? Convert(object? value, Type targetType, object? parameter, System.Globalization.CultureInfo culture)
    {
        return value?.ToString() switch
        {
            "Inbound" => "icon_inbound",
            "Outbound" => "icon_outbound",
            "Internal" => "icon_phone",
            _ => null
        };
    }

    public object? ConvertBack(object? value, Type targetType, object? parameter, System.Globalization.CultureInfo culture)
    {
        throw new NotSupportedException();
    }
}
