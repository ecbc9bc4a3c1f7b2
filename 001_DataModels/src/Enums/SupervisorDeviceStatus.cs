using System.ComponentModel;

namespace DataModels.Enums;
/// <summary>
/// Status values for supervisor device lifecycle
/// </summary>
public enum SupervisorDeviceStatus
{
    /// <summary>
    /// Device is offline or unreachable
    /// </summary>
    [Description("Offline")]
    Offline = 0,

    /// <summary>
    /// Device is online and operating normally
    /// </summary>
    [Description("Online")]
    Online = 1,

    /// <summary>
    /// Device is online but experiencing issues (battery low, sensor error, etc.)
    /// </summary>
    [Description("Warning")]
    Warning = 2,

    /// <summary>
    /// Device has triggered an alarm condition
    /// </summary>
    [Description("Alarm")]
    Alarm = 3,

    /// <summary>
    /// Device is under maintenance
    /// </summary>
    [Description("Maintenance")]
    Maintenance = 4
}
