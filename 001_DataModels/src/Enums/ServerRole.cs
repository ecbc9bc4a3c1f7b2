/*
 * Lists server roles, each labelled with the software it runs. OTHER is zero, so it is the
 * default.
 */
using System.ComponentModel;

namespace DataModels.Enums
{
    public enum ServerRole
    {
        [Description("Kamailio")] SIP = 1,
        [Description("FreeSWITCH")] MEDIA = 2,
        [Description("Hypervisor")] HYPERVISOR = 3,
        OTHER = 0,
    }
}
