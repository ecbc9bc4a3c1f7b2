using System.ComponentModel;

namespace DataModels.Enums;

/// <summary>
/// WiFi security modes.
/// Maps to api/Enum/NSSConfig.php enWifiSecurityMode.
/// </summary>
public enum WifiSecurityMode
{
    /// <summary>
    /// Open network - no password required.
    /// </summary>
    [Description("None (Open)")]
    None = 0,

    /// <summary>
    /// WPA2 Personal with passphrase.
    /// </summary>
    [Description("WPA2 Personal")]
    WPA2Personal = 1,

    /// <summary>
    /// WPA3 Personal with SAE (Simultaneous Authentication of Equals).
    /// </summary>
    [Description("WPA3 Personal")]
    WPA3Personal = 2,

    /// <summary>
    /// Transition mode - supports both WPA2 and WPA3 clients.
    /// </summary>
    [Description("WPA2/WPA3 Mixed")]
    WPA2WPA3Mixed = 3
}
