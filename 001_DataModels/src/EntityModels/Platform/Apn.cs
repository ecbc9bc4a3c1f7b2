/*
 * Stores an APN with a required name of up to 100 characters, an optional owning organisation,
 * soft-delete fields and its carrier links through SimCarrierApn rows.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using DataModels.EntityModels.Commercial;

namespace DataModels.EntityModels.Platform;
#region Apn

public class Apn
{
    public Guid Id { get; set; }

    [Required]
    [MaxLength(100)]
    public string Name { get; set; } = string.Empty;

    [MaxLength(500)]
    public string Description { get; set; } = string.Empty;

    /// <summary>
    /// Nullable: when empty, the APN has no private organisation; when set, the navigation below
    /// refers to that organisation.
    /// </summary>
    public Guid? PrivateOrganisationId { get; set; }
    public virtual Organisation? PrivateOrganisation { get; set; }

    public DateTime CreatedAtUtc { get; set; } = DateTime.UtcNow;
    public DateTime? ModifiedAtUtc { get; set; }
    /// <summary>
    /// Soft-delete flag and its timestamp; this class sets neither, so callers must set both.
    /// </summary>
    public bool IsDeleted { get; set; }
    public DateTime? DeletedAtUtc { get; set; }

    public virtual ICollection<SimCarrierApn> CarrierApns { get; set; } = new List<SimCarrierApn>();
}
#endregion
