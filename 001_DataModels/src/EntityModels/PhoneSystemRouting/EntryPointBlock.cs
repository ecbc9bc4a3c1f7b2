using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using DataModels.EntityModels.Platform;

namespace DataModels.EntityModels.PhoneSystemRouting;

public class EntryPointBlock : SystemRoutingBlock
{
    /// <summary>
    /// This can be empty when the number comes from the PSTN allocation or the block is the default
    /// entry point.
    /// </summary>
    public string PhoneNumber { get; set; } = string.Empty;
    
    public bool IsDefault { get; set; }
    
    /// <summary>
    /// Navigation property to PSTN number allocation
    /// </summary>
    [ForeignKey("PstnNumberAllocationId")]
    [InverseProperty("EntryPointBlocks")]
    public virtual PstnNumberAllocation? PstnNumberAllocation { get; set; }
    
    /// <summary>
    /// Foreign key to PSTN number allocation (optional for default entry points)
    /// </summary>
    public Guid? PstnNumberAllocationId { get; set; }

    public override RoutingDecision HandleCall(ActiveInboundCall call)
    {
        // Entry point immediately continues to 'call'
        return RoutingDecision.ContinueTo("call");
    }

    public override Dictionary<string, string> GetOutputLabels()
    {
        return new Dictionary<string, string>
        {
            { "call", "Incoming Call" }
        };
    }

    public override string GetRoutingBlockType() => "EntryPoint";

    /// <summary>
    /// The flow starts here, so nothing may connect into this block.
    /// </summary>
    public override bool CanHaveIncomingConnections => false;
    
    public override List<string> ValidateConfiguration()
    {
        var errors = base.ValidateConfiguration();
        
        // Only validate phone number if not assigned to a PSTN number allocation
        // Entry points assigned via PstnNumberAllocationId will use the allocation's phone number
        if (string.IsNullOrWhiteSpace(PhoneNumber) && !PstnNumberAllocationId.HasValue && !IsDefault)
        {
            errors.Add("Phone number is required for non-default entry points");
        }
        
        return errors;
    }
}
