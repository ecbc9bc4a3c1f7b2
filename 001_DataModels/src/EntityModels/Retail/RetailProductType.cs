/*
 * Retail product kinds numbered 1 to 3; zero matches no member.
 */
namespace DataModels.EntityModels.Retail;

public enum RetailProductType
{
    SingleLineVoice = 1,
    Broadband = 2,
    Ethernet = 3,
}
