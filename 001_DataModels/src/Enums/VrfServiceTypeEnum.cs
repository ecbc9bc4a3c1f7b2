using System.ComponentModel.DataAnnotations;

namespace DataModels.Enums;

/// <summary>
/// Service type enum for VRF aggregation and grouping
/// </summary>
public enum VrfServiceTypeEnum
{
    /// <summary>
    /// Fiber-to-the-X (FTTP, FTTC, FTTH)
    /// </summary>
    [Display(Name = "FTTx")]
    FTTX = 1,

    /// <summary>
    /// Ethernet service
    /// </summary>
    [Display(Name = "Ethernet")]
    Ethernet = 2,

    /// <summary>
    /// SIM/Mobile data service
    /// </summary>
    [Display(Name = "SIM")]
    SIM = 3
}
