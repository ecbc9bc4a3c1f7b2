namespace DataModels.EntityModels.Platform.SystemModules;

public class ScriptAppModule : SystemModule
{
}
