namespace DataModels.EntityModels.Platform.SystemModules;

public class PinCheckModule : SystemModule
{
}
