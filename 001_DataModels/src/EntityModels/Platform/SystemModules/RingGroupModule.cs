namespace DataModels.EntityModels.Platform.SystemModules;

/// <summary>
/// Module that rings a group of members.
/// </summary>
public class RingGroupModule : SystemModule
{
}
