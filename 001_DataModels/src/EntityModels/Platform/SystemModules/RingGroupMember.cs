namespace DataModels.EntityModels.Platform.SystemModules;

/// <summary>
/// A member of a ring group.
/// </summary>
public class RingGroupMember
{
    public Guid Id { get; set; }
}
