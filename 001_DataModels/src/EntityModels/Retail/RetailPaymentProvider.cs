/*
 * Retail payment providers; the provider at 0 is what an unset value reads as.
 */
namespace DataModels.EntityModels.Retail;

public enum RetailPaymentProvider
{
    Stripe = 0,
    AppleIap = 1,
    GoogleIap = 2,
    GoCardless = 3,
}
