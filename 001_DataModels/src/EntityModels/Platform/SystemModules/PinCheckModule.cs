namespace DataModels.EntityModels.Platform.SystemModules;

/// <summary>
/// Module that asks the caller for a PIN.
/// </summary>
public class PinCheckModule : SystemModule
{
}
