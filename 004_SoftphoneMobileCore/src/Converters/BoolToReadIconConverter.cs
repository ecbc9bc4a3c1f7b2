using System.Globalization;
using Microsoft.Maui.Controls;

namespace Softphone.Mobile.Core.Converters;

/// <summary>
/// Labels the read/unread toggle of a voicemail row from its IsUnread flag: an unread message
/// offers "Mark Read", a read one "Mark Unread".
/// </summary>
public class BoolToReadIconConverter : IValueConverter
{
    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        return value is true ? "Mark Read" : "Mark Unread";
    }

    public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        throw new NotSupportedException();
    }
}
