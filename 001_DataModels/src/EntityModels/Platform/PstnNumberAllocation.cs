/*
 * Records a number passed from one organisation to another, plus the extensions, single lines,
 * phone systems and entry point blocks that use it. Only AllocatedToId is nullable here, so an
 * allocation can exist with no recipient.
 */
using DataModels.EntityModels.Commercial;
using DataModels.EntityModels.PhoneSystemRouting;
using DataModels.EntityModels.Platform.CallingPoints;

namespace DataModels.EntityModels.Platform;

/// <summary>
/// A number allocated to an organisation and what uses it (extensions, lines, entry points).
/// </summary>
public class PstnNumberAllocation
{
    public Guid Id { get; set; }
    public Guid? AllocatedToId { get; set; }
    public virtual Organisation? AllocatedTo { get; set; }
    public virtual Organisation? AllocatedBy { get; set; }
    /// <summary>
    /// Collections of the same type are kept apart by role: an extension using this number as its
    /// DDI belongs in this list, and one presenting it on outbound calls belongs in the next.
    /// </summary>
    public virtual ICollection<Extension> ExtensionsUsingAsDDI { get; set; } = new List<Extension>();
    public virtual ICollection<Extension> ExtensionsUsingAsOutboundNumber { get; set; } = new List<Extension>();
    public virtual ICollection<PhoneSystem> PhoneSystemsUsingAsDefaultOutbound { get; set; } = new List<PhoneSystem>();
    public virtual ICollection<SingleLine> SingleLinesUsingAsDDI { get; set; } = new List<SingleLine>();
    public virtual ICollection<SingleLine> SingleLinesUsingAsOutboundNumber { get; set; } = new List<SingleLine>();
    public virtual ICollection<EntryPointBlock> EntryPointBlocks { get; set; } = new List<EntryPointBlock>();
    public virtual SystemRoutingBlock? InboundRoutingBlock { get; set; }
    public Guid AllocatedById { get; set; }
    public Guid InboundRoutingBlockId { get; set; }
}
