using System.ComponentModel;

namespace DataModels.Enums
{
    /// <summary>
    /// User role types for RBAC hierarchy.
    /// Tier 1: SystemAdmin (global)
    /// Tier 2: PartnerAdmin (partner-level)
    /// Tier 3: PartnerUser (partner-level, read-only)
    /// Tier 4: CustomerAdmin (customer-level)
    /// Tier 5: CustomerUser (customer-level, read-only)
    /// </summary>
    public enum UserRole
    {
        /// <summary>Global administrator with unrestricted access</summary>
        [Description("System Admin")]
        SystemAdmin = 1,

        /// <summary>Partner administrator with full access to assigned accounts</summary>
        [Description("Partner Admin")]
        PartnerAdmin = 2,

        /// <summary>Partner user with read-only access to assigned accounts</summary>
        [Description("Partner User")]
        PartnerUser = 3,

        /// <summary>Customer administrator with full access to customer resources</summary>
        [Description("Customer Admin")]
        CustomerAdmin = 4,

        /// <summary>Customer user with read-only access to customer resources</summary>
        [Description("Customer User")]
        CustomerUser = 5
    }
}
