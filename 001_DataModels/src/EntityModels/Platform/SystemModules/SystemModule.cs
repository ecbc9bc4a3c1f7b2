using DataModels.ApiModels.CallState;
using DataModels.ApiModels.RoutingFlow;
using DataModels.EntityModels.PhoneSystemRouting;
using Microsoft.EntityFrameworkCore;

namespace DataModels.EntityModels.Platform.SystemModules;

/// <summary>
/// A phone system's configurable call-handling module (stored TPH); routing blocks point at it.
/// </summary>
public abstract class SystemModule
{
    public Guid Id { get; set; }

    public string Name { get; set; } = string.Empty;

    public Guid PhoneSystemId { get; set; }
    public virtual PhoneSystem PhoneSystem { get; set; } = null!;

    public virtual ICollection<SystemRoutingBlock> SystemRoutingBlocks { get; set; } = new List<SystemRoutingBlock>();

    /// <summary>
    /// Processes a call and returns the action to take; by default it continues without an output.
    /// </summary>
    public virtual Task<Dictionary<string, string>> ProcessCallAsync(ActiveCallState callState, Microsoft.EntityFrameworkCore.DbContext dbContext)
    {
        return Task.FromResult(new Dictionary<string, string> { ["action"] = "continue" });
    }

    public virtual List<RoutingOutput> GetRoutingOutputs()
    {
        return new List<RoutingOutput>();
    }
}
