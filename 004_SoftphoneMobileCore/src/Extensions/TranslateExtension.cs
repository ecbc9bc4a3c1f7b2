using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;
using Softphone.Mobile.Core.Services;

namespace Softphone.Mobile.Core.Extensions;

/// <summary>
/// <c>{ext:Translate Key}</c>: binds a property to the localized string of <see cref="Key"/>.
/// The binding goes through the <see cref="LocalizationService"/> indexer, so it is re-read
/// when the language changes. Without a registered LocalizationService the key itself is shown.
/// </summary>
[ContentProperty(nameof(Key))]
[AcceptEmptyServiceProvider]
public class TranslateExtension : IMarkupExtension<BindingBase>
{
    public string Key { get; set; } = string.Empty;

    public BindingBase ProvideValue(IServiceProvider serviceProvider)
    {
        var localization = IPlatformApplication.Current?.Services.GetService<LocalizationService>();
        if (localization is null)
            return new Binding(Binding.SelfPath, source: Key);

        return new Binding($"[{Key}]", BindingMode.OneWay, source: localization);
    }

    object IMarkupExtension.ProvideValue(IServiceProvider serviceProvider) => ProvideValue(serviceProvider);
}
