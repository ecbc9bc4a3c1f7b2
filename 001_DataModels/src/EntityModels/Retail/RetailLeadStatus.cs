/*
 * Retail lead states numbered 1 to 5; zero matches no member.
 */
namespace DataModels.EntityModels.Retail;

public enum RetailLeadStatus
{
    New = 1,
    Contacted = 2,
    OrderPlaced = 3,
    Rejected = 4,
    Expired = 5,
}
