/*
 * Join row that offers an AddonGroup for a ServiceProductType, saying whether a choice from the
 * group is mandatory, which order types it applies to and where it is shown.
 */
using System.ComponentModel.DataAnnotations.Schema;

namespace DataModels.EntityModels.Commercial;

public class AddonGroupAvailability
{
    public Guid Id { get; set; }

    public Guid AddonGroupId { get; set; }
    public virtual AddonGroup AddonGroup { get; set; }

    public Guid ServiceProductTypeId { get; set; }
    public virtual ServiceProductType ServiceProductType { get; set; }

    public bool IsMandatory { get; set; } = false;
    
    /// <summary>
    /// Raw JSON text capped at 500 characters by the column type. It is null when not set.
    /// </summary>
    [Column(TypeName = "nvarchar(500)")]
    public string? OrderTypesJson { get; set; }
    
    public int DisplayOrder { get; set; } = 1;
    public DateTime CreatedAtUtc { get; set; } = DateTime.UtcNow;
}
