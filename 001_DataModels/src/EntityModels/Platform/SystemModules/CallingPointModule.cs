namespace DataModels.EntityModels.Platform.SystemModules;

/// <summary>
/// Module that delivers the call to a calling point.
/// </summary>
public class CallingPointModule : SystemModule
{
}
