using DataModels.Enums;
using DataModels.EntityModels.Commercial;
using DataModels.EntityModels.NetworkAppliances;
using DataModels.EntityModels.PhoneSystemRouting;
using DataModels.EntityModels.Platform.Acs;
using DataModels.EntityModels.Platform.CallingPoints;
using DataModels.EntityModels.Platform.Directories;
using DataModels.EntityModels.Platform.SystemModules;

namespace DataModels.EntityModels.Platform;

public class RecordingAccessLog
{
    public Guid Id { get; set; }
    public virtual Recording? Recording { get; set; }
    public Guid AccessedByUserId { get; set; }
    public Guid RecordingId { get; set; }
}
