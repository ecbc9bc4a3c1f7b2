/*
 * Ticket states are numbered 1 to 5 with display labels. The Pending values name the party the
 * ticket waits on, and Closed comes last.
 */
using System.ComponentModel;

namespace DataModels.Enums;

public enum TicketStatus
{
    [Description("Open")]
    Open = 1,

    [Description("Pending Customer")]
    PendingCustomer = 2,

    [Description("Pending Supplier")]
    PendingSupplier = 3,

    [Description("Pending Upstream")]
    PendingUpstream = 4,

    [Description("Closed")]
    Closed = 5
}
