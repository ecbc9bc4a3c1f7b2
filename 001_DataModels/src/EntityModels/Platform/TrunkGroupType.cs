/*
 * Trunk group ownership kinds numbered 1 and 2; zero is unnamed.
 */
namespace DataModels.EntityModels.Platform;

public enum TrunkGroupType
{
    LandaviaManaged = 1,
    CustomerOwned = 2
}
