/*
 * Entity kinds a spend limit applies to; no member has the value 2.
 */
namespace DataModels.EntityModels.Commercial;

public enum SpendLimitEntityType
{
    Extension = 1,
    PhoneSystem = 3,
    Organisation = 4
}
