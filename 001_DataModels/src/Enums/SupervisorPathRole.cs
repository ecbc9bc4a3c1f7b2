using System.ComponentModel;

namespace DataModels.Enums;
/// <summary>
/// Role of a network path on a given device.
/// </summary>
public enum SupervisorPathRole
{
    /// <summary>
    /// Path is enabled but not selected for primary or alternative use.
    /// </summary>
    [Description("Supplementary")]
    Supplementary = 0,

    /// <summary>
    /// Path is the device's preferred route for outbound and inbound traffic.
    /// </summary>
    [Description("Primary")]
    Primary = 1,

    /// <summary>
    /// Path provides failover capacity if the primary path goes Down.
    /// </summary>
    [Description("Alternative")]
    Alternative = 2
}
