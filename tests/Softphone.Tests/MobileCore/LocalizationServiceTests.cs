/*
 * Checks the mobile localization service: its starting culture, saving a chosen language to
 * preferences so that a new instance starts in it, the list of languages it offers, and falling
 * back to the key when a string has no translation. An iOS device with in-memory preferences is
 * installed for each test. Dispose restores the current and UI cultures captured at construction,
 * because SetLanguage changes CultureInfo.CurrentUICulture.
 */
using System.ComponentModel;
using System.Globalization;
using Microsoft.Maui.Devices;
using Softphone.Mobile.Core.Services;

namespace Softphone.Tests.MobileCore;

[Collection(DeviceCollection.Name)]
public sealed class LocalizationServiceTests : IDisposable
{
    private readonly DeviceStandIn _device = new(DevicePlatform.iOS);
    private readonly CultureInfo _culture = CultureInfo.CurrentCulture;
    private readonly CultureInfo _uiCulture = CultureInfo.CurrentUICulture;

    public void Dispose()
    {
        CultureInfo.CurrentCulture = _culture;
        CultureInfo.CurrentUICulture = _uiCulture;
        _device.Dispose();
    }

    [Fact]
    public void ChosenLanguageIsSavedAndUsedByTheNextStart()
    {
        var service = new LocalizationService();
        // With empty preferences the service starts in en-GB.
        Assert.Equal("en-GB", service.CurrentCulture.Name);

        var changed = new List<string?>();
        ((INotifyPropertyChanged)service).PropertyChanged += (_, e) => changed.Add(e.PropertyName);
        service.SetLanguage("nl");

        Assert.Equal("nl", _device.Preferences.Values["AppLanguage"]);
        // The indexer change is raised under the name "Item[]", the name that bindings to an
        // indexer listen for, so bound text refreshes.
        Assert.Contains("Item[]", changed);
        // A second instance reads AppLanguage back from the same preferences and starts in Dutch.
        Assert.Equal("nl", new LocalizationService().CurrentCulture.Name);
        Assert.Equal("nl", CultureInfo.CurrentUICulture.Name);
    }

    [Fact]
    public void ListsTheLanguagesItCanSwitchTo()
    {
        var languages = new LocalizationService().GetAvailableLanguages();

        Assert.Equal(["en-GB", "fr", "de", "it", "es", "nl", "ro", "pl"], languages.Select(l => l.Code));
        // Each display name puts the flag ahead of the language's own name.
        Assert.Equal("🇳🇱 Nederlands", languages.Single(l => l.Code == "nl").DisplayName);
    }

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void MissingStringsFallBackToTheirKey(bool withResourceAssembly)
    {
        var service = new LocalizationService();
        // An unknown key comes back unchanged both with no resource assembly and with the
        // service's own assembly set.
        if (withResourceAssembly)
            service.SetResourceAssembly(typeof(LocalizationService).Assembly);

        Assert.Equal("Voicemail_Title", service["Voicemail_Title"]);
        Assert.Equal("Voicemail_Title", service.GetString("Voicemail_Title"));
    }
}
