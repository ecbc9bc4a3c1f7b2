using DataModels.Enums;
using DataModels.EntityModels.Commercial;
using DataModels.EntityModels.NetworkAppliances;
using DataModels.EntityModels.PhoneSystemRouting;
using DataModels.EntityModels.Platform;
using DataModels.EntityModels.Platform.Acs;
using DataModels.EntityModels.Platform.CallingPoints;
using DataModels.EntityModels.Platform.Directories;

namespace DataModels.EntityModels.Platform.SystemModules;

public class Ivr : SystemModule
{
    public string AnnouncementOnStart { get; set; } = string.Empty;
    public string AnnouncementOnInputError { get; set; } = string.Empty;
    public virtual ICollection<IvrOption> IvrOptions { get; set; } = new List<IvrOption>();
    public int InputTimeoutSeconds { get; set; }
    public Guid AnnouncementOnStartId { get; set; }
    public Guid AnnouncementOnInputErrorId { get; set; }
}
