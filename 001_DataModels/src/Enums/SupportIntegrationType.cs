/*
 * Lists external ticketing integrations numbered 1 to 3 with display labels. CustomAPI is numbered
 * 99, apart from the rest.
 */
using System.ComponentModel;

namespace DataModels.Enums
{
    public enum SupportIntegrationType
    {
        [Description("Freshdesk")]
        Freshdesk = 1,

        [Description("Zendesk")]
        Zendesk = 2,

        [Description("ServiceNow")]
        ServiceNow = 3,

        [Description("Custom API")]
        CustomAPI = 99
    }
}
