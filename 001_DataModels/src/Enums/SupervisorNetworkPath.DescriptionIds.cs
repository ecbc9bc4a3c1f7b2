using System.ComponentModel;

namespace DataModels.Enums;
/// <summary>
/// Supervisor network paths – four-path model driving WAN pools, IPv6 PD,
/// bonding, and failover. Stable lowercase-hyphenated <see cref="DescriptionAttribute"/>
/// is the canonical ID used in config templates, the ATS event log,
/// and control-plane messages.
/// </summary>
public enum SupervisorNetworkPath
{
    /// <summary>
    /// Wired fibre ONT WAN.
    /// </summary>
    [Description("ethernet")]
    Ethernet = 0,

    /// <summary>
    /// Wi-Fi client path.
    /// </summary>
    [Description("wifi")]
    WiFi = 1,

    /// <summary>
    /// LTE/5G modem A.
    /// </summary>
    [Description("lte-a")]
    LteA = 2,

    /// <summary>
    /// LTE/5G modem B.
    /// </summary>
    [Description("lte-b")]
    LteB = 3
}
