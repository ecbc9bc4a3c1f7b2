/*
 * Ticket severity runs from Low (1) to High (3). A higher number means more severe, so values
 * compare in that order.
 */
using System.ComponentModel;

namespace DataModels.Enums;

public enum TicketSeverity
{
    [Description("Low")]
    Low = 1,

    [Description("Medium")]
    Medium = 2,

    [Description("High")]
    High = 3
}
