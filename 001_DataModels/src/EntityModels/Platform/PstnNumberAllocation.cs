using DataModels.Enums;
using DataModels.EntityModels.Commercial;
using DataModels.EntityModels.NetworkAppliances;
using DataModels.EntityModels.PhoneSystemRouting;
using DataModels.EntityModels.Platform.Acs;
using DataModels.EntityModels.Platform.CallingPoints;
using DataModels.EntityModels.Platform.Directories;
using DataModels.EntityModels.Platform.SystemModules;

namespace DataModels.EntityModels.Platform;

public class PstnNumberAllocation
{
    public Guid Id { get; set; }
    public Guid? AllocatedToId { get; set; }
    public virtual Organisation? AllocatedTo { get; set; }
    public string AllocatedBy { get; set; } = string.Empty;
    public string ExtensionsUsingAsDDI { get; set; } = string.Empty;
    public int ExtensionsUsingAsOutboundNumber { get; set; }
    public string PhoneSystemsUsingAsDefaultOutbound { get; set; } = string.Empty;
    public string SingleLinesUsingAsDDI { get; set; } = string.Empty;
    public int SingleLinesUsingAsOutboundNumber { get; set; }
    public virtual ICollection<EntryPointBlock> EntryPointBlocks { get; set; } = new List<EntryPointBlock>();
    public string InboundRoutingBlock { get; set; } = string.Empty;
    public Guid AllocatedById { get; set; }
    public Guid InboundRoutingBlockId { get; set; }
}
