/*
 * Asset classes: EXTENSION is 1 and CALLS is 2; zero is unnamed.
 */
namespace DataModels.Enums;

public enum AssetClassType
{
    EXTENSION = 1,
    CALLS = 2
}
