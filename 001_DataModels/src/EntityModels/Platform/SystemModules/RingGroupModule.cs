namespace DataModels.EntityModels.Platform.SystemModules;

public class RingGroupModule : SystemModule
{
}
