using System.ComponentModel;

namespace DataModels.Enums;
/// <summary>
/// Application types supported by the Supervisor device
/// </summary>
public enum SupervisorApplicationType
{
    /// <summary>
    /// EN50136 - Intruder Alarm
    /// </summary>
    [Description("EN50136 Intruder Alarm")]
    EN50136 = 1,

    /// <summary>
    /// Commercial Refrigeration Monitoring
    /// </summary>
    [Description("Commercial Refrigeration")]
    Refrigeration = 2,

    /// <summary>
    /// Environmental Monitoring
    /// </summary>
    [Description("Environmental Monitoring")]
    Environmental = 3,

    /// <summary>
    /// General Purpose Remote Monitoring
    /// </summary>
    [Description("General")]
    General = 4,

    /// <summary>
    /// EN54 Fire Alarm
    /// </summary>
    [Description("EN54 Fire Alarm")]
    EN54 = 5,
}
