namespace DataModels.EntityModels.Platform.SystemModules;

public class QueueAgentMembership
{
    public Guid Id { get; set; }
    public bool Active { get; set; }
    public bool SignedIn { get; set; }
}
