/*
 * Refrigeration appliance kinds with Description labels; values 1 to 7 are specific kinds.
 */
using System.ComponentModel;

namespace DataModels.Enums;

public enum ApplianceType
{
    [Description("Walk-In Cooler")]
    WalkInCooler = 1,

    [Description("Walk-In Freezer")]
    WalkInFreezer = 2,

    [Description("Reach-In Cooler")]
    ReachInCooler = 3,

    [Description("Reach-In Freezer")]
    ReachInFreezer = 4,

    [Description("Display Case")]
    DisplayCase = 5,

    [Description("Ice Machine")]
    IceMachine = 6,

    [Description("Condenser")]
    Condenser = 7,

    /// <summary>
    /// Other sits apart at 99, leaving 8 to 98 free for new kinds without renumbering.
    /// </summary>
    [Description("Other")]
    Other = 99
}
