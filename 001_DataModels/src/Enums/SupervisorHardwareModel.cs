using System.ComponentModel;

namespace DataModels.Enums;
/// <summary>
/// Hardware models for Supervisor devices
/// </summary>
public enum SupervisorHardwareModel
{
    /// <summary>
    /// Supervisor Duo series
    /// </summary>
    [Description("Supervisor Duo")]
    Supervisor_Duo = 1,

    /// <summary>
    /// Supervisor Core series
    /// </summary>
    [Description("Supervisor Core")]
    Supervisor_Core = 2,

    /// <summary>
    /// Supervisor Core IP series (physical appliance)
    /// </summary>
    [Description("Supervisor Core IP")]
    Supervisor_Core_IP = 3,

    /// <summary>
    /// Supervisor Virtual appliance
    /// Created at initial provisioning step as a placeholder until physical appliance is attached.
    /// Physical appliances then cover over the virtual one.
    /// </summary>
    [Description("Supervisor Virtual")]
    Supervisor_Virtual = 4
}
