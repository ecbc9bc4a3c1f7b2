using System.Globalization;
using Microsoft.Maui.Controls;
using Softphone.Desktop.Markup;

namespace Softphone.Desktop.Converters;

/// <summary>
/// Converts a desktop icon logical name to an ImageSource. Routes through
/// <see cref="DesktopIconResolver.ToImageSource"/> so a converter-driven binding (e.g. IsBusy toggling
/// between a progress spinner and an Image) receives the same platform-resolved source as XAML
/// markup usage. Returns <see langword="null"/> for null/empty names rather than constructing an
/// empty <see cref="FileImageSource"/> — the host Image's Source accepts null and renders nothing.
/// </summary>
public sealed class DesktopIconSourceConverter : IValueConverter
{
    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        // Null, a blank name or a value of an unsupported type gives null, and the Image then
        // shows nothing.
        return DesktopIconResolver.ToImageSource(value);
    }

    public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        throw new NotSupportedException();
    }
}
