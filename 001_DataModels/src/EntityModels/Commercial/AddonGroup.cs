/*
 * Named group of addons, made available per service product type through AddonGroupAvailability
 * rows.
 */
using System.ComponentModel.DataAnnotations;

namespace DataModels.EntityModels.Commercial;

public class AddonGroup
{
    public Guid Id { get; set; }

    [Required]
    [StringLength(200)]
    public string Name { get; set; }

    [StringLength(1000)]
    public string Description { get; set; }
    
    /// <summary>
    /// Required label for the choice of selecting no addon from the group.
    /// </summary>
    [Required]
    [StringLength(200)]
    public string NoSelectionLabel { get; set; }
    
    /// <summary>
    /// Defaults to 100, while availability rows default to 1.
    /// </summary>
    public int DisplayOrder { get; set; } = 100;
    public DateTime CreatedAtUtc { get; set; } = DateTime.UtcNow;

    public virtual ICollection<AddonGroupAvailability> GroupAvailabilities { get; set; } = [];
    public virtual ICollection<Addon> Addons { get; set; } = [];
}
