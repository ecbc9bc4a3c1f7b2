/*
 * Acs device states; Unknown is 0, so an unset value reads as Unknown, and each state has a
 * Description label.
 */
using System.ComponentModel;

namespace DataModels.Enums;

public enum AcsDeviceStatus
{
    [Description("Unknown")]
    Unknown = 0,

    [Description("Online")]
    Online = 1,

    [Description("Offline")]
    Offline = 2,

    [Description("Provisioning")]
    Provisioning = 3,

    [Description("Error")]
    Error = 4
}
