using DataModels.Enums;
using DataModels.EntityModels.Commercial;
using DataModels.EntityModels.NetworkAppliances;
using DataModels.EntityModels.PhoneSystemRouting;
using DataModels.EntityModels.Platform.Acs;
using DataModels.EntityModels.Platform.CallingPoints;
using DataModels.EntityModels.Platform.Directories;
using DataModels.EntityModels.Platform.SystemModules;

namespace DataModels.EntityModels.Platform;

public class TrunkGroupMember
{
    public Guid Id { get; set; }
    public virtual TrunkGroup? TrunkGroup { get; set; }
    public virtual VoiceCarrier? VoiceCarrier { get; set; }
    public Guid TrunkGroupId { get; set; }
    public int Priority { get; set; }
    public bool IsActive { get; set; }
    public Guid VoiceCarrierId { get; set; }
}
