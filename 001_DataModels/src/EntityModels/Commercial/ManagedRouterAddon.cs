/*
 * HardwareAddon subtype for managed routers, adding port counts, Wi-Fi and firmware details.
 */
using System.ComponentModel.DataAnnotations;

namespace DataModels.EntityModels.Commercial;

public class ManagedRouterAddon : HardwareAddon
{
    /// <summary>
    /// Defaults to true, unlike the other flags here.
    /// </summary>
    public bool SupportsAcs { get; set; } = true;

    [StringLength(50)]
    public string? DefaultFirmwareVersion { get; set; }

    public int? LanPorts { get; set; }

    public int? WanPorts { get; set; }

    public bool HasWifi { get; set; }
}
