using System.ComponentModel;

namespace DataModels.Enums;
/// <summary>
/// Connectivity types supported by the Supervisor device for network connections
/// </summary>
public enum SupervisorConnectivityType
{
    /// <summary>
    /// WiFi connectivity only
    /// </summary>
    [Description("WiFi")]
    WiFi = 1,

    /// <summary>
    /// Ethernet (LAN) connectivity only
    /// </summary>
    [Description("Ethernet")]
    Ethernet = 2,

    /// <summary>
    /// LTE/Cellular connectivity - single modem
    /// </summary>
    [Description("LTE Single")]
    LTE_Single = 3,

    /// <summary>
    /// LTE/Cellular connectivity - dual modem for redundancy
    /// </summary>
    [Description("LTE Dual")]
    LTE_Dual = 4
}
