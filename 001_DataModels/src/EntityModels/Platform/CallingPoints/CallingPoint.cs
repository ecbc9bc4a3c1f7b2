using DataModels.EntityModels.Platform;

namespace DataModels.EntityModels.Platform.CallingPoints;

/// <summary>
/// Anything a call can be delivered to (stored TPH): extensions, external numbers, voicemail boxes, single lines.
/// </summary>
public class CallingPoint
{
    public Guid Id { get; set; }
    public string? AssociatedUserId { get; set; }
    public virtual ApplicationUser? AssociatedUser { get; set; }
    public bool IsActive { get; set; }
    public string DisplayName { get; set; } = string.Empty;
    public string Reference { get; set; } = string.Empty;
    public bool IsDeleted { get; set; }
}
