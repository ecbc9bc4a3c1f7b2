/*
 * Retail payment account modes numbered 1 and 2; zero is unnamed.
 */
namespace DataModels.EntityModels.Retail;

public enum RetailPaymentAccountMode
{
    Direct = 1,
    OnBehalfOfPartner = 2,
}
