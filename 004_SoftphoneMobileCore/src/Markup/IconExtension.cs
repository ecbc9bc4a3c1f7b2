using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;
using Softphone.Mobile.Core.Resources;

namespace Softphone.Mobile.Core.Markup;

/// <summary>
/// <c>{markup:Icon Name}</c>: the image of one of the app's icons by its base name (see
/// <see cref="Icons"/>), resolved to the platform's file name; a blank name gives null.
/// </summary>
[ContentProperty(nameof(Name))]
[AcceptEmptyServiceProvider]
public class IconExtension : IMarkupExtension<ImageSource>
{
    public string Name { get; set; } = string.Empty;

    public ImageSource ProvideValue(IServiceProvider serviceProvider) => Icons.ToImageSource(Name)!;

    object IMarkupExtension.ProvideValue(IServiceProvider serviceProvider) => ProvideValue(serviceProvider);
}
