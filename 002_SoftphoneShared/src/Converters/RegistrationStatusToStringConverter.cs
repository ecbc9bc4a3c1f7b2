/*
 * Turns a SipRegistrationStatus into display text for one-way MAUI bindings. Convert picks a
 * resource key for each status, and GetLocalizedString resolves it. It looks among the loaded
 * assemblies for one named Softphone.Mobile and reads its AppStrings resources in the current UI
 * culture. If that fails, it returns built-in English text.
 */
using Microsoft.Maui.Controls;
using DataModels.Enums;

namespace Softphone.Shared.Converters;

/// <summary>
/// Converts SipRegistrationStatus enum values to localized display strings.
/// </summary>
public class RegistrationStatusToStringConverter : IValueConverter
{
    public object? Convert(object? value, Type targetType, object? parameter, System.Globalization.CultureInfo culture)
    {
        // Null or any value that is not a status yields the Unknown text instead of throwing.
        if (value is SipRegistrationStatus status)
        {
            // An undefined enum value, such as a number cast to the enum, also lands on the
            // Unknown key.
            return status switch
            {
                SipRegistrationStatus.Registered => GetLocalizedString("Accounts_Status_Registered"),
                SipRegistrationStatus.Registering => GetLocalizedString("Accounts_Status_Registering"),
                SipRegistrationStatus.Failed => GetLocalizedString("Accounts_Status_Failed"),
                SipRegistrationStatus.Unregistered => GetLocalizedString("Accounts_Status_Unregistered"),
                _ => GetLocalizedString("Accounts_Status_Unknown")
            };
        }
        return GetLocalizedString("Accounts_Status_Unknown");
    }

    public object? ConvertBack(object? value, Type targetType, object? parameter, System.Globalization.CultureInfo culture)
    {
        throw new NotSupportedException();
    }

    private static string GetLocalizedString(string key)
    {
        // Any exception from the assembly or resource lookup is swallowed, so a missing resource
        // file falls back to the English text below.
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
                
                // A null or empty translation counts as missing, so the English switch applies; a
                // key that switch does not list is returned as it is.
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
            "Accounts_Status_Registered" => "Registered",
            "Accounts_Status_Registering" => "Registering...",
            "Accounts_Status_Failed" => "Registration Failed",
            "Accounts_Status_Unregistered" => "Not Registered",
            "Accounts_Status_Unknown" => "Unknown",
            _ => key
        };
    }
}
