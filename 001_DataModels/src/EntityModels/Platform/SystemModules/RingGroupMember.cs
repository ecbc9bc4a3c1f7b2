namespace DataModels.EntityModels.Platform.SystemModules;

public class RingGroupMember
{
    public Guid Id { get; set; }
}
