using System.ComponentModel;

namespace DataModels.Enums;

/// <summary>
/// WiFi frequency band.
/// Maps to api/Enum/NSSConfig.php enWifiBand.
/// </summary>
public enum WifiBand
{
    /// <summary>
    /// 2.4 GHz band.
    /// </summary>
    [Description("2.4 GHz")]
    Band2_4GHz = 0,

    /// <summary>
    /// 5 GHz band.
    /// </summary>
    [Description("5 GHz")]
    Band5GHz = 1,

    /// <summary>
    /// 6 GHz band.
    /// </summary>
    [Description("6 GHz")]
    Band6GHz = 2
}
