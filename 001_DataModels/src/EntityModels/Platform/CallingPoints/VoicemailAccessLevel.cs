/*
 * Voicemail access levels; ListenOnly is 0 and therefore the default.
 */
namespace DataModels.EntityModels.Platform.CallingPoints;

public enum VoicemailAccessLevel
{
    ListenOnly = 0,
    Admin = 1
}
