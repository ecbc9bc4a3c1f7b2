using DataModels.EntityModels.Platform;

namespace DataModels.EntityModels.Platform.SystemModules;

/// <summary>
/// Voice menu: greeting, options and how long to wait for input.
/// </summary>
public class Ivr : SystemModule
{
    public virtual AudioPlayoutItem? AnnouncementOnStart { get; set; }
    public virtual AudioPlayoutItem? AnnouncementOnInputError { get; set; }
    public virtual ICollection<IvrOption> IvrOptions { get; set; } = new List<IvrOption>();
    public int InputTimeoutSeconds { get; set; }
    public Guid? AnnouncementOnStartId { get; set; }
    public Guid? AnnouncementOnInputErrorId { get; set; }
}
