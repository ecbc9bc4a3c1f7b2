using DataModels.Enums;
using DataModels.EntityModels.Commercial;
using DataModels.EntityModels.NetworkAppliances;
using DataModels.EntityModels.PhoneSystemRouting;
using DataModels.EntityModels.Platform.Acs;
using DataModels.EntityModels.Platform.CallingPoints;
using DataModels.EntityModels.Platform.Directories;
using DataModels.EntityModels.Platform.SystemModules;

namespace DataModels.EntityModels.Platform;

public class PhoneSystem
{
    public Guid Id { get; set; }
    public virtual TrunkGroup? TrunkGroup { get; set; }
    public virtual ICollection<DestinationBarringRule> DestinationBarringRules { get; set; } = new List<DestinationBarringRule>();
    public virtual Domain? Domain { get; set; }
    public string AudioLibrary { get; set; } = string.Empty;
    public virtual ICollection<AudioPlayoutItem> AudioPlayoutItems { get; set; } = new List<AudioPlayoutItem>();
    public Guid DomainId { get; set; }
    public Guid TrunkGroupId { get; set; }
}
