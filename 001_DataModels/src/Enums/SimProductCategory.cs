using System.ComponentModel;

namespace DataModels.Enums;

/// <summary>
/// Product category for SIM products in the catalog
/// </summary>
public enum SimProductCategory
{
    /// <summary>
    /// Physical SIM card hardware (one-time purchase or annual rental)
    /// </summary>
    [Description("SIM Card (Hardware Only)")]
    SimCard = 1,

    /// <summary>
    /// Data plan (recurring monthly charge for data usage)
    /// </summary>
    [Description("Data Plan")]
    DataPlan = 2
}
