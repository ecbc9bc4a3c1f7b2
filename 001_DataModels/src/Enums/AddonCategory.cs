/*
 * Addon categories numbered 1 and 2; zero matches no member.
 */
namespace DataModels.Enums;

public enum AddonCategory
{
    ConfigurationAddon = 1,
    BundledService = 2,
}
