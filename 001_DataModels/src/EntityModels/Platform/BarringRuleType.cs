/*
 * Barring rule match kinds: prefix is 1 and regex is 2.
 */
namespace DataModels.EntityModels.Platform;

public enum BarringRuleType
{
    Prefix = 1,
    Regex = 2
}
