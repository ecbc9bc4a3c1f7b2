using Softphone.Mobile.Core.Models.SIP;
using Softphone.Mobile.Core.Models;
using DataModels.Models;
using DataModels.ApiModels.SoftPhone;
using DataModels.Enums;

namespace Softphone.Mobile.Core.Services;

/// <summary>
/// Represents a language option for the app.
/// </summary>
public class LanguageInfo
{
    /// <summary>
    /// Ex: "en", "nl"
    /// </summary>
    public string Code { get; set; } = string.Empty;

    /// <summary>
    /// Ex: "English", "Dutch"
    /// </summary>
    public string Name { get; set; } = string.Empty;

    /// <summary>
    /// Ex: Native name, e.g., "Nederlands"
    /// </summary>
    public string NativeName { get; set; } = string.Empty;

    /// <summary>
    /// Ex: "🇺🇸", "🇳🇱"
    /// </summary>
    public string FlagIcon { get; set; } = string.Empty;

    /// <summary>
    /// Combines flag and native name, for example "🇳🇱 Nederlands". An empty FlagIcon leaves a
    /// leading space.
    /// </summary>
    public string DisplayName => $"{FlagIcon} {NativeName}";
}
