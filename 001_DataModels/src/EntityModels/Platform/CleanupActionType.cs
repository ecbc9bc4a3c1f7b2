/*
 * Cleanup steps numbered 1 to 3, from role removal to user notification.
 */
namespace DataModels.EntityModels.Platform;

public enum CleanupActionType
{
    RoleRemovedFromProfile = 1,
    ProfileUnassignedFromUsers = 2,
    UserNotified = 3,
}
