/*
 * Looks up localized strings in a resource assembly and tracks the app's current language. The
 * constructor restores the language saved under "AppLanguage" in MAUI Preferences, falls back to
 * en-GB, and applies it to the thread's culture. SetResourceAssembly must run before lookups can
 * return translations; until then the indexer returns the key itself. SetLanguage switches
 * culture, saves the choice and raises change notifications so bound UI text refreshes.
 */
using System.ComponentModel;
using System.Globalization;
using System.Runtime.CompilerServices;
using System.Resources;
using System.Reflection;
using Softphone.Shared.Services.Interfaces;

namespace Softphone.Mobile.Core.Services;

public class LocalizationService : INotifyPropertyChanged, ILocalizer
{
    private ResourceManager? _resourceManager;
    private CultureInfo _currentCulture;
    
    public event PropertyChangedEventHandler? PropertyChanged;
    
    private string _resourceBaseName = "Softphone.Mobile.Resources.Strings.AppStrings";

    public LocalizationService()
    {
        var savedLanguage = Microsoft.Maui.Storage.Preferences.Get("AppLanguage", string.Empty);
        if (!string.IsNullOrEmpty(savedLanguage))
        {
            // An unrecognised saved name makes the CultureInfo constructor throw, so construction
            // fails rather than falling back.
            _currentCulture = new CultureInfo(savedLanguage);
        }
        else
        {
            _currentCulture = new CultureInfo("en-GB");
        }
        
        CultureInfo.CurrentCulture = _currentCulture;
        CultureInfo.CurrentUICulture = _currentCulture;
    }

    public void SetResourceAssembly(Assembly resourceAssembly, string? resourceBaseName = null)
    {
        if (resourceBaseName != null)
        {
            _resourceBaseName = resourceBaseName;
        }
        else
        {
            var assemblyName = resourceAssembly.GetName().Name;
            // For an assembly named "Softphone.Mobile" this yields
            // "Softphone.Mobile.Resources.Strings.AppStrings".
            _resourceBaseName = $"{assemblyName}.Resources.Strings.AppStrings";
        }
        
        _resourceManager = new ResourceManager(_resourceBaseName, resourceAssembly);
    }

    public CultureInfo CurrentCulture => _currentCulture;

    public string this[string key]
    {
        get
        {
            // Before SetResourceAssembly has been called, every lookup echoes its key.
            if (_resourceManager == null)
                return key;

            try
            {
                // A missing key gives null, so the key is shown; a missing resource file throws
                // and is caught below.
                return _resourceManager.GetString(key, _currentCulture) ?? key;
            }
            catch
            {
                return key;
            }
        }
    }

    public string GetString(string key)
    {
        var value = this[key];
        // Return the value even if it equals the key - this allows fallback values to work
        return value ?? key;
    }

    public void SetLanguage(string cultureName)
    {
        // Exact Name comparison, so "fr" and "fr-FR" count as different and still switch.
        if (_currentCulture.Name == cultureName)
            return;

        _currentCulture = new CultureInfo(cultureName);
        CultureInfo.CurrentCulture = _currentCulture;
        CultureInfo.CurrentUICulture = _currentCulture;
        
        // Save to preferences
        Microsoft.Maui.Storage.Preferences.Set("AppLanguage", cultureName);
        
        OnPropertyChanged(nameof(CurrentCulture));
        // "Item[]" is the name bindings watch for an indexer; raising it re-reads every this[key]
        // binding.
        OnPropertyChanged("Item[]"); // For indexer binding
    }

    public List<LanguageInfo> GetAvailableLanguages()
    {
        // Builds a new list on each call; each Code is passed to SetLanguage as a culture name.
        return new List<LanguageInfo>
        {
            new() { Code = "en-GB", Name = "English", NativeName = "English", FlagIcon = "🇬🇧" },
            new() { Code = "fr", Name = "French", NativeName = "Français", FlagIcon = "🇫🇷" },
            new() { Code = "de", Name = "German", NativeName = "Deutsch", FlagIcon = "🇩🇪" },
            new() { Code = "it", Name = "Italian", NativeName = "Italiano", FlagIcon = "🇮🇹" },
            new() { Code = "es", Name = "Spanish", NativeName = "Español", FlagIcon = "🇪🇸" },
            new() { Code = "nl", Name = "Dutch", NativeName = "Nederlands", FlagIcon = "🇳🇱" },
            new() { Code = "ro", Name = "Romanian", NativeName = "Română", FlagIcon = "🇷🇴" },
            new() { Code = "pl", Name = "Polish", NativeName = "Polski", FlagIcon = "🇵🇱" },
        };
    }

    /// <summary>
    /// When no name is passed, CallerMemberName supplies the calling member's name.
    /// </summary>
    protected virtual void OnPropertyChanged([CallerMemberName] string? propertyName = null)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}
