/*
 * Turns a SipRegistrationVisualState into display text for one-way MAUI bindings. Each key is
 * resolved the same way as in the status converter: the AppStrings resources of a loaded
 * Softphone.Mobile assembly in the current UI culture, or else built-in English. Unlike that
 * converter, unknown input here reads as Ready, not Unknown.
 */
using Microsoft.Maui.Controls;
using DataModels.Enums;

namespace Softphone.Shared.Converters;

/// <summary>
/// Converts SipRegistrationVisualState enum values to localized display strings.
/// </summary>
public class RegistrationVisualStateToStringConverter : IValueConverter
{
    public object? Convert(object? value, Type targetType, object? parameter, System.Globalization.CultureInfo culture)
    {
        if (value is SipRegistrationVisualState visualState)
        {
            // Ok uses the Registered key and Problem uses the Failed key, so with no resources Ok
            // shows "Registered" and Problem shows "Registration Failed".
            return visualState switch
            {
                SipRegistrationVisualState.Idle => GetLocalizedString("Accounts_VisualStatus_Ready"),
                SipRegistrationVisualState.Connecting => GetLocalizedString("Accounts_VisualStatus_Connecting"),
                SipRegistrationVisualState.Ok => GetLocalizedString("Accounts_VisualStatus_Registered"), // Use "Registered" for success
                SipRegistrationVisualState.Problem => GetLocalizedString("Accounts_VisualStatus_Failed"),
                _ => GetLocalizedString("Accounts_VisualStatus_Ready")
            };
        }
        // Null or a non-enum value reads as Ready, matching the default arm for undefined enum
        // values.
        return GetLocalizedString("Accounts_VisualStatus_Ready");
    }

    public object? ConvertBack(object? value, Type targetType, object? parameter, System.Globalization.CultureInfo culture)
    {
        throw new NotSupportedException();
    }

    private static string GetLocalizedString(string key)
    {
        // Exceptions from finding the assembly or reading resources are swallowed and fall through
        // to the English text.
        try
        {
            // Find the Softphone.Mobile assembly (which contains AppStrings resources)
            var mobileAssembly = System.Linq.Enumerable.FirstOrDefault(
                AppDomain.CurrentDomain.GetAssemblies(),
                a => a.GetName().Name == "Softphone.Mobile");
            
            if (mobileAssembly != null)
            {
                var resourceManager = new System.Resources.ResourceManager(
                    "Softphone.Mobile.Resources.Strings.AppStrings",
                    mobileAssembly);
                
                var localizedString = resourceManager.GetString(key, System.Globalization.CultureInfo.CurrentUICulture);
                
                // An empty translation is ignored, and the fallback switch returns the key string
                // itself for any key it does not list.
                if (!string.IsNullOrEmpty(localizedString))
                {
                    return localizedString;
                }
            }
        }
        catch
        {
            // Fall through to defaults
        }
        
        // Fallback to English strings if resource lookup fails
        return key switch
        {
            "Accounts_VisualStatus_Ready" => "Ready",
            "Accounts_VisualStatus_Connecting" => "Connecting…",
            "Accounts_VisualStatus_Registered" => "Registered",
            "Accounts_VisualStatus_Failed" => "Registration Failed",
            _ => key
        };
    }
}
