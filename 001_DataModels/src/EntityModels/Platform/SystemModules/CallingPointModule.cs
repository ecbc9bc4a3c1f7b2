namespace DataModels.EntityModels.Platform.SystemModules;

public class CallingPointModule : SystemModule
{
}
