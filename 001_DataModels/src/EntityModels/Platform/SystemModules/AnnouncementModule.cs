using DataModels.EntityModels.Platform;

namespace DataModels.EntityModels.Platform.SystemModules;

public class AnnouncementModule : SystemModule
{
    public virtual AudioPlayoutItem? Announcement { get; set; }
    public Guid AnnouncementPlayoutId { get; set; }
}
