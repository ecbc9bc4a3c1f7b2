/*
 * Billing integrations with Description labels; CustomAPI sits apart at 99 and shows as "Custom
 * API".
 */
using System.ComponentModel;

namespace DataModels.Enums;

public enum BillingIntegrationType
{
    [Description("Xero")]
    Xero = 1,

    [Description("QuickBooks")]
    QuickBooks = 2,

    [Description("Sage")]
    Sage = 3,

    [Description("Custom API")]
    CustomAPI = 99
}
