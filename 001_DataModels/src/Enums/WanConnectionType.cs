using System.ComponentModel;

namespace DataModels.Enums;

/// <summary>
/// WAN connection type definitions.
/// Maps to api/Enum/NSSConfig.php enWANConnType.
/// </summary>
public enum WanConnectionType
{
    /// <summary>
    /// PPPoE during registration, then IPoE during security scan.
    /// </summary>
    [Description("PPPoE")]
    PPPoE = 0,

    /// <summary>
    /// IP over Ethernet (DHCP or static).
    /// </summary>
    [Description("IPoE (DHCP)")]
    IPoE = 1,

    /// <summary>
    /// Cellular APN.
    /// </summary>
    [Description("Cellular APN")]
    CellularApn = 2
}
