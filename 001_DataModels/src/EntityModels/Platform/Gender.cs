/*
 * Gender values; FEMALE is 0, so an unassigned field reads as FEMALE.
 */
namespace DataModels.EntityModels.Platform;

public enum Gender
{
    MALE = 1,
    FEMALE = 0,

    NEUTRAL = 2
}
