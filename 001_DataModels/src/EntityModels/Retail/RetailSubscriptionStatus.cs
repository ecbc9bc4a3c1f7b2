/*
 * Retail subscription states; AwaitingEmailVerification is 0, so an unset value reads as it.
 */
namespace DataModels.EntityModels.Retail;

public enum RetailSubscriptionStatus
{
    AwaitingEmailVerification = 0,
    PendingProvisioning = 1,
    Active = 2,
    Suspended = 3,
    Cancelled = 4,
}
