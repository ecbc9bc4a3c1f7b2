using System.ComponentModel.DataAnnotations.Schema;
using DataModels.EntityModels.Platform;
using DataModels.EntityModels.Platform.SystemModules;

namespace DataModels.EntityModels.PhoneSystemRouting;

public class QueueBlock : SystemRoutingBlock
{
    /// <summary>
    /// Get the queue module from SystemModule (System Routing Block can contain a Queue Module).
    /// </summary>
    [NotMapped]
    public QueueModule? QueueModule => SystemModule as QueueModule;
    
    
    
    public override RoutingDecision HandleCall(ActiveInboundCall call)
    {
        // Queue processing typically waits - continue to timeout for standard check
        return RoutingDecision.ContinueTo("timeout");
    }

    public override string GetRoutingBlockType() => "Queue";
    
    public override List<string> ValidateConfiguration()
    {
        var errors = base.ValidateConfiguration();
        
        // A missing module passes this check, because null <= 0 is false.
        if (QueueModule?.MaxWaitMinutes <= 0)
            errors.Add("Queue max wait time must be greater than 0 minutes");
            
        return errors;
    }
    
    /// <summary>
    /// Get the number of agents in this queue
    /// </summary>
    public int GetActiveAgentCount()
    {
        // This counts active memberships, not signed-in ones, and returns 0 when the module or its
        // memberships are not loaded.
        return QueueModule?.QueueAgentMemberships?.Count(m => m.Active) ?? 0;
    }
    
    /// <summary>
    /// Get the number of agents currently signed in to this queue
    /// </summary>
    public int GetSignedInAgentCount()
    {
        return QueueModule?.QueueAgentMemberships?.Count(m => m.Active && m.SignedIn) ?? 0;
    }
    
    /// <summary>
    /// Get the ring strategy for this queue
    /// </summary>
    public string GetRingStrategy()
    {
        // "SEQUENCE" is used only when there is no module. Otherwise the enum name of the module's
        // strategy is returned.
        return QueueModule?.RingStrategy.ToString() ?? "SEQUENCE";
    }
    
    /// <summary>
    /// Check if queue has any available agents
    /// </summary>
    public bool HasAvailableAgents()
    {
        return GetSignedInAgentCount() > 0;
    }
    
    /// <summary>
    /// Get configuration summary for designer display
    /// </summary>
    public string GetConfigurationSummary()
    {
        var totalAgents = GetActiveAgentCount();
        var signedInAgents = GetSignedInAgentCount();
        var strategy = GetRingStrategy();
        // A missing module shows as "0min max wait", for example "0 agents (0 signed in), SEQUENCE
        // strategy, 0min max wait".
        var maxWait = QueueModule?.MaxWaitMinutes ?? 0;
        
        return $"{totalAgents} agents ({signedInAgents} signed in), {strategy} strategy, {maxWait}min max wait";
    }
}
