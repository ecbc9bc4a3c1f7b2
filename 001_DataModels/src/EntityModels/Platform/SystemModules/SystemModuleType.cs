/*
 * System module kinds; None is 0, so an unset value reads as None.
 */
namespace DataModels.EntityModels.Platform.SystemModules;

public enum SystemModuleType
{
    None = 0,
    RingGroup = 1,
    Queue = 2,
    IVR = 3,
    TimeOfDay = 4,
    Announcement = 5,
    Voicemail = 6,
    ScriptApp = 7,
}
