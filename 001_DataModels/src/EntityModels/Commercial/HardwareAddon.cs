/*
 * Addon subtype for physical hardware, adding manufacturer, model, a provisioning flag and an
 * optional warranty length in months.
 */
using System.ComponentModel.DataAnnotations;

namespace DataModels.EntityModels.Commercial;

public class HardwareAddon : Addon
{
    [StringLength(100)]
    public string? Manufacturer { get; set; }

    [StringLength(100)]
    public string? ModelNumber { get; set; }

    public bool RequiresProvisioning { get; set; }

    public int? WarrantyMonths { get; set; }
}
