/*
 * Invoice states numbered 1 to 7; PartiallyPaid comes last at 7, after Void.
 */
namespace DataModels.EntityModels.Commercial;

public enum InvoiceStatus
{
    Draft = 1,

    Issued = 2,

    Sent = 3,

    Paid = 4,

    Overdue = 5,

    Void = 6,

    PartiallyPaid = 7
}
