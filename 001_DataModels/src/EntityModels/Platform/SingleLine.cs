using DataModels.Enums;
using DataModels.EntityModels.Commercial;
using DataModels.EntityModels.NetworkAppliances;
using DataModels.EntityModels.PhoneSystemRouting;
using DataModels.EntityModels.Platform.Acs;
using DataModels.EntityModels.Platform.CallingPoints;
using DataModels.EntityModels.Platform.Directories;
using DataModels.EntityModels.Platform.SystemModules;

namespace DataModels.EntityModels.Platform;

public class SingleLine : Service
{
    public virtual TrunkGroup? TrunkGroup { get; set; }
    public virtual Voicemail? Voicemail { get; set; }
    public virtual Domain? Domain { get; set; }
    public string ClosedHoursAnnouncement { get; set; } = string.Empty;
    public string AudioLibrary { get; set; } = string.Empty;
    public Guid DomainId { get; set; }
    public Guid ClosedHoursAnnouncementId { get; set; }
    public Guid TrunkGroupId { get; set; }
}
