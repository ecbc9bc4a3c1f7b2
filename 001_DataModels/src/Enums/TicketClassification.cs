/*
 * Lists ticket categories numbered 1 to 5 with display labels. Other covers tickets that fit none
 * of the rest.
 */
using System.ComponentModel;

namespace DataModels.Enums;

public enum TicketClassification
{
    [Description("Outage")]
    Outage = 1,

    [Description("Performance Issue")]
    PerformanceIssue = 2,

    [Description("General Query")]
    GeneralQuery = 3,

    [Description("Billing")]
    Billing = 4,

    [Description("Other")]
    Other = 5
}
