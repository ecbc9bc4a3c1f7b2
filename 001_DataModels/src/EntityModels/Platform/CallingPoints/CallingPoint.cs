using DataModels.Enums;
using DataModels.EntityModels.Commercial;
using DataModels.EntityModels.NetworkAppliances;
using DataModels.EntityModels.PhoneSystemRouting;
using DataModels.EntityModels.Platform;
using DataModels.EntityModels.Platform.Acs;
using DataModels.EntityModels.Platform.Directories;
using DataModels.EntityModels.Platform.SystemModules;

namespace DataModels.EntityModels.Platform.CallingPoints;

public abstract class CallingPoint
{
    public Guid Id { get; set; }
    public string? AssociatedUserId { get; set; }
    public virtual ApplicationUser? AssociatedUser { get; set; }
    public bool IsActive { get; set; }
    public string DisplayName { get; set; } = string.Empty;
    public string Reference { get; set; } = string.Empty;
    public bool IsDeleted { get; set; }
}
