/*
 * Persists a hardware appliance that belongs to exactly one site, with descriptive and install
 * details, create and modify audit fields, soft-delete flags and the sensors attached to it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using DataModels.Enums;

namespace DataModels.EntityModels.Platform;
#region Appliance

/// <summary>
/// Core record of a hardware appliance deployed at a site.
/// </summary>
public class Appliance
{
    [Key]
    public Guid Id { get; set; }

    [Required]
    public Guid SiteId { get; set; }

    /// <summary>
    /// null! only silences the nullable warning; the navigation holds nothing until it is loaded or
    /// assigned, so use SiteId when only the key is needed.
    /// </summary>
    [ForeignKey(nameof(SiteId))]
    public virtual Site Site { get; set; } = null!;

    [Required, MaxLength(200)]
    public string Name { get; set; } = string.Empty;

    [Required]
    public ApplianceType ApplianceType { get; set; }

    [MaxLength(200)]
    public string? Manufacturer { get; set; }

    [MaxLength(200)]
    public string? ModelNumber { get; set; }

    [MaxLength(200)]
    public string? SerialNumber { get; set; }

    [MaxLength(500)]
    public string? LocationDescription { get; set; }

    public DateTime? InstalledAtUtc { get; set; }

    [MaxLength(2000)]
    public string? Notes { get; set; }

    public string? CreatedByUserId { get; set; }
    /// <summary>
    /// Defaults to the UTC time the object is constructed, not the time it is saved.
    /// </summary>
    public DateTime CreatedAtUtc { get; set; } = DateTime.UtcNow;
    public DateTime? ModifiedAtUtc { get; set; }
    public string? ModifiedByUserId { get; set; }

    public bool IsDeleted { get; set; }
    public DateTime? DeletedAtUtc { get; set; }

    /// <summary>
    /// Starts as an empty list, so sensors can be added without a null check.
    /// </summary>
    public virtual ICollection<Sensor> Sensors { get; set; } = new List<Sensor>();
}
#endregion
