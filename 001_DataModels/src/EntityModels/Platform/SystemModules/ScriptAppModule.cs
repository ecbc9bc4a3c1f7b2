namespace DataModels.EntityModels.Platform.SystemModules;

/// <summary>
/// Module that runs a script application.
/// </summary>
public class ScriptAppModule : SystemModule
{
}
