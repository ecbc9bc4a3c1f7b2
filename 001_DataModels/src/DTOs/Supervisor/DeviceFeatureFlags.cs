namespace DataModels.DTOs.Supervisor;

/// <summary>
/// What a device can do, derived at commissioning from the panel's models table
/// and overridable per installation. Drives which controls the client renders -
/// there is no per-panel logic in the app.
/// </summary>
[Flags]
public enum DeviceFeatureFlags : long
{
    None = 0,

    /// <summary>
    /// Each capability is one bit of a long. For example, PanelStatus | ArmDisarm = 5. A new
    /// capability takes the next free bit, 1 &lt;&lt; 5.
    /// </summary>
    PanelStatus = 1 << 0,
    ZoneStatus = 1 << 1,

    ArmDisarm = 1 << 2,
    VirtualKeypad = 1 << 3,

    EventLog = 1 << 4
}
