using System.ComponentModel;

namespace DataModels.Enums;
/// <summary>
/// Health state for an individual network path.
/// Tri-state mirror of <see cref="SupervisorDeviceHealthState"/> scoped to
/// a single WAN path.
/// </summary>
public enum SupervisorPathHealthState
{
    /// <summary>
    /// Path state has not been observed yet.
    /// </summary>
    [Description("Unknown")]
    Unknown = 0,

    /// <summary>
    /// Path is operational.
    /// </summary>
    [Description("Up")]
    Up = 1,

    /// <summary>
    /// Path is failed or unreachable (link down, modem offline).
    /// </summary>
    [Description("Down")]
    Down = 2
}
