/*
 * Invoice detail export kinds numbered 1 to 3; zero is unnamed.
 */
namespace DataModels.EntityModels.Commercial;

public enum InvoiceDetailExportType
{
    CallDetails = 1,

    ServiceBreakdown = 2,

    UsageSummary = 3
}
