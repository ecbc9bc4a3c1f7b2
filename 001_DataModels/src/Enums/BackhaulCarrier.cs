/*
 * Backhaul carriers numbered 1 to 7; zero matches no member.
 */
namespace DataModels.Enums;

public enum BackhaulCarrier
{
    Sky = 1,
    TalkTalk = 2,
    Neos = 3,
    Zen = 4,
    MS3 = 5,
    BtWholesale = 6,
    Elevate = 7
}
