/*
 * Transaction states; Pending is 0, so an unset value reads as Pending.
 */
namespace DataModels.EntityModels.Commercial;

public enum TransactionStatus
{
    Pending = 0,
    Invoiced = 1,
    Credited = 2,
    Void = 3
}
