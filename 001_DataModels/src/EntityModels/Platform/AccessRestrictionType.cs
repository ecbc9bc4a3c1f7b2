/*
 * Access restriction kinds; Role, at 1, is the only member.
 */
namespace DataModels.EntityModels.Platform;

public enum AccessRestrictionType
{
    Role = 1
}
