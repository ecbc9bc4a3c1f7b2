/*
 * IVR destination kinds: a calling point at 1 or a module at 2.
 */
namespace DataModels.EntityModels.Platform.SystemModules;

public enum IvrDestinationType
{
    CALLINGPOINT = 1,
    MODULE = 2
}
