/*
 * Named call bundle made of CallBundleAllowance rows, each granting monthly minutes to one
 * DestinationGroup, and linked to the VoiceServiceProductType entries that include it. It carries
 * creation and modification audit fields plus separate active and deleted flags.
 */
using System.ComponentModel.DataAnnotations;

namespace DataModels.EntityModels.Commercial;

public class CallBundle
{
    public Guid Id { get; set; }

    [Required]
    [MaxLength(200)]
    public string Name { get; set; } = string.Empty;

    [MaxLength(100)]
    public string Reference { get; set; } = string.Empty;

    [MaxLength(500)]
    public string? Description { get; set; }

    /// <summary>
    /// IsActive and IsDeleted are independent, so a deleted bundle may still read as active unless
    /// both are set.
    /// </summary>
    public bool IsActive { get; set; } = true;

    public bool IsDeleted { get; set; } = false;

    public DateTime CreatedAtUtc { get; set; } = DateTime.UtcNow;
    public string? CreatedByUserId { get; set; }

    public DateTime? ModifiedAtUtc { get; set; }
    public string? ModifiedByUserId { get; set; }

    /// <summary>
    /// Both collections start as empty lists, so items can be added to a new bundle without a null
    /// check.
    /// </summary>
    public virtual ICollection<CallBundleAllowance> Allowances { get; set; } = new List<CallBundleAllowance>();
    public virtual ICollection<VoiceServiceProductType> Products { get; set; } = new List<VoiceServiceProductType>();
}
