using DataModels.Enums;

namespace DataModels.EntityModels.Platform.SystemModules;

/// <summary>
/// Call queue: agents, ring strategy and the longest wait.
/// </summary>
public class QueueModule : SystemModule
{
    public int MaxWaitMinutes { get; set; }
    public virtual ICollection<QueueAgentMembership> QueueAgentMemberships { get; set; } = new List<QueueAgentMembership>();
    public RingStrategy RingStrategy { get; set; }
}
