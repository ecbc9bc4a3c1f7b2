/*
 * Site membership roles; Member is 0 and therefore the default.
 */
namespace DataModels.EntityModels.Platform;

public enum SiteMembershipRole
{
    Member = 0,
    Admin = 1
}
