/*
 * Acs action kinds numbered 0 to 6. Reboot is 0 and therefore the default, and each Description
 * gives a spaced label such as "Factory Reset".
 */
using System.ComponentModel;

namespace DataModels.Enums;

public enum AcsActionType
{
    [Description("Reboot")]
    Reboot = 0,

    [Description("Factory Reset")]
    FactoryReset = 1,

    [Description("Firmware Push")]
    FirmwarePush = 2,

    [Description("Config Apply")]
    ConfigApply = 3,

    [Description("Parameter Set")]
    ParameterSet = 4,

    [Description("Parameter Get")]
    ParameterGet = 5,

    [Description("Connection Request")]
    ConnectionRequest = 6
}
