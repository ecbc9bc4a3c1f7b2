using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;

namespace Softphone.Desktop.Markup;

/// <summary>
/// Markup extension that resolves a logical desktop icon name to an <see cref="ImageSource"/> based
/// on the host platform. On Windows the platform-scaled variant is referenced (matching the MAUI
/// app-icon convention); on every other TFM the base filename is used.
///
/// Usage:
/// <code>
/// &lt;Image Source="{converters:DesktopIcon Name='icon_about.png'}" /&gt;
/// </code>
/// </summary>
[ContentProperty(nameof(Name))]
public sealed class DesktopIconExtension : IMarkupExtension<ImageSource>
{
    public string Name { get; set; } = string.Empty;

    public ImageSource ProvideValue(IServiceProvider serviceProvider)
        => DesktopIconResolver.ToImageSource(Name) ?? ImageSource.FromFile(string.Empty);

    object IMarkupExtension.ProvideValue(IServiceProvider serviceProvider) => ProvideValue(serviceProvider);
}

/// <summary>
/// Resolves desktop icons for scalar XAML properties that cannot host nested markup extensions,
/// such as <see cref="MenuFlyoutItem.IconImageSource"/>.
/// </summary>
public static class DesktopIconResolver
{
    /// <summary>
    /// An ImageSource is returned unchanged. Strings that are blank or whitespace, and values of
    /// any other type, give null.
    /// </summary>
    public static ImageSource? ToImageSource(object? value)
        => value switch
        {
            ImageSource source => source,
            string name when !string.IsNullOrWhiteSpace(name) => ImageSource.FromFile(Resolve(name)),
            _ => null
        };

    public static string Resolve(string name)
    {
        var file = Path.GetFileName(name);
        var baseName = Path.GetFileNameWithoutExtension(file);
        // On Windows the extension is always replaced: "a/icon_about.png" becomes
        // "icon_about.scale-200.png". Elsewhere any directory is dropped, giving "icon_about.png".
        return OperatingSystem.IsWindows() ? $"{baseName}.scale-200.png" : (!string.IsNullOrWhiteSpace(file) ? file : name);
    }
}
