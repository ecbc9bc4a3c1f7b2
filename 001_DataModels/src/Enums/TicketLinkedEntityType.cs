/*
 * Lists the kinds of record a ticket can link to, grouped by hundreds. Extension 1, SingleLine 2,
 * PstnNumber 3 and Sim 200 share their numbers with ServiceType.
 */
using System.ComponentModel;

namespace DataModels.Enums;

public enum TicketLinkedEntityType
{
    // Telephony
    [Description("Extension")]
    Extension = 1,

    [Description("Single Line")]
    SingleLine = 2,

    [Description("PSTN Number")]
    PstnNumber = 3,

    /// <summary>
    /// ServiceType uses no value 4, so this value has no counterpart there.
    /// </summary>
    [Description("Phone System")]
    PhoneSystem = 4,

    // Broadband
    [Description("Broadband Line")]
    BroadbandLine = 100,

    [Description("Ethernet Line")]
    EthernetLine = 101,

    // Mobile/M2M
    [Description("SIM")]
    Sim = 200,

    // Retail
    [Description("Retail Customer")]
    RetailCustomer = 300
}
