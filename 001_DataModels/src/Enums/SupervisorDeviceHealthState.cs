using System.ComponentModel;

namespace DataModels.Enums;
/// <summary>
/// Device health states for monitoring and dashboard organization
/// </summary>
public enum SupervisorDeviceHealthState
{
    /// <summary>
    /// Device state is unknown - no health data received
    /// </summary>
    [Description("Unknown")]
    Unknown = 0,

    /// <summary>
    /// Device is online and operating normally
    /// </summary>
    [Description("Online")]
    Online = 1,

    /// <summary>
    /// Device is online but experiencing issues
    /// </summary>
    [Description("Degraded")]
    Degraded = 2,

    /// <summary>
    /// Device is offline or unreachable
    /// </summary>
    [Description("Offline")]
    Offline = 3
}
