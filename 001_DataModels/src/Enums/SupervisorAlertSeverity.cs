using System.ComponentModel;

namespace DataModels.Enums;
/// <summary>
/// Alert severity levels for supervisor device health monitoring
/// </summary>
public enum SupervisorAlertSeverity
{
    /// <summary>
    /// Informational - no action required
    /// </summary>
    [Description("Info")]
    Info = 1,

    /// <summary>
    /// Warning - attention may be needed
    /// </summary>
    [Description("Warning")]
    Warning = 2,

    /// <summary>
    /// Error - issue requires attention
    /// </summary>
    [Description("Error")]
    Error = 3,

    /// <summary>
    /// Critical - immediate action required
    /// </summary>
    [Description("Critical")]
    Critical = 4
}
