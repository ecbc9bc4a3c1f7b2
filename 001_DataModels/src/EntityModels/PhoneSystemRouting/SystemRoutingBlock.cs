using DataModels.ApiModels.RoutingFlow;
using DataModels.EntityModels.Platform;
using DataModels.EntityModels.Platform.SystemModules;

namespace DataModels.EntityModels.PhoneSystemRouting;

/// <summary>
/// A block of a phone system's call-routing flow (stored TPH by BlockType). Blocks are joined by
/// RoutingConnections from a named output of one block to the next block.
/// </summary>
public abstract class SystemRoutingBlock : IHandleCall
{
    public Guid Id { get; set; }

    public string Name { get; set; } = string.Empty;

    public Guid PhoneSystemId { get; set; }
    public virtual PhoneSystem PhoneSystem { get; set; } = null!;

    /// <summary>
    /// Module (IVR, queue, time of day, ...) whose settings this block runs with.
    /// </summary>
    public Guid? SystemModuleId { get; set; }
    public virtual SystemModule? SystemModule { get; set; }

    public virtual ICollection<RoutingConnection> OutgoingConnections { get; set; } = new List<RoutingConnection>();
    public virtual ICollection<RoutingConnection> IncomingConnections { get; set; } = new List<RoutingConnection>();

    public abstract RoutingDecision HandleCall(ActiveInboundCall call);

    /// <summary>
    /// Output key to label; by default the block's routing outputs.
    /// </summary>
    public virtual Dictionary<string, string> GetOutputLabels()
    {
        return GetRoutingOutputs().ToDictionary(o => o.Key, o => o.Name);
    }

    /// <summary>
    /// Outputs for the designer; by default those of the linked module.
    /// </summary>
    public virtual List<RoutingOutput> GetRoutingOutputs()
    {
        return SystemModule?.GetRoutingOutputs() ?? new List<RoutingOutput>();
    }

    public abstract string GetRoutingBlockType();

    public virtual bool CanHaveIncomingConnections => true;

    public virtual bool CanHaveOutgoingConnections => true;

    public virtual List<string> ValidateConfiguration()
    {
        var errors = new List<string>();
        if (string.IsNullOrWhiteSpace(Name))
            errors.Add("Block name is required");
        return errors;
    }
}
