/*
 * Addon subtype adding an optional IP allocation type and address count.
 */
using System.ComponentModel.DataAnnotations;

namespace DataModels.EntityModels.Commercial;

public class IpAddon : Addon
{
    [StringLength(50)]
    public string? IpAllocationType { get; set; }

    public int? IpCount { get; set; }
}
