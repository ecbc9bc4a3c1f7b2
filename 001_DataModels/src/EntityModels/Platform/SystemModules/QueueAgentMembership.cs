namespace DataModels.EntityModels.Platform.SystemModules;

/// <summary>
/// An agent's place in a queue; Active members can take calls once SignedIn.
/// </summary>
public class QueueAgentMembership
{
    public Guid Id { get; set; }
    public bool Active { get; set; }
    public bool SignedIn { get; set; }
}
