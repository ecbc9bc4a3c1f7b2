using System.ComponentModel;

namespace DataModels.Enums
{
    /// <summary>
    /// Local API status values for SIM/IoT service assets.
    /// Mutually exclusive with WhistleOut network status values.
    /// </summary>
    public enum SimStatus
    {
        /// <summary>
        /// Unallocated is 0, so a new or unset SIM reads as unallocated.
        /// </summary>
        [Description("Unallocated")]
        Unallocated = 0,

        [Description("Active")]
        Active = 1,

        [Description("Inactive")]
        Inactive = 2,

        [Description("Pending Activation")]
        PendingActivate = 3,

        [Description("Retired")]
        Retired = 4,

        /// <summary>
        /// NetworkSuspend is a distinct state from Inactive, shown to users as "Network Suspended".
        /// </summary>
        [Description("Network Suspended")]
        NetworkSuspend = 5
    }
}
