using DataModels.EntityModels.Platform;

namespace DataModels.EntityModels.Platform.SystemModules;

/// <summary>
/// Module that plays one announcement.
/// </summary>
public class AnnouncementModule : SystemModule
{
    public virtual AudioPlayoutItem? Announcement { get; set; }
    public Guid AnnouncementPlayoutId { get; set; }
}
