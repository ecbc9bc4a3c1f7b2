using System.ComponentModel;

namespace DataModels.Enums;
/// <summary>
/// Provisioning states for Supervisor device lifecycle
/// </summary>
public enum SupervisorProvisioningState
{
    /// <summary>
    /// Device has not been provisioned - no certificate installed
    /// </summary>
    [Description("Unprovisioned")]
    Unprovisioned = 0,

    /// <summary>
    /// Device has been successfully provisioned with valid mTLS certificate
    /// </summary>
    [Description("Provisioned")]
    Provisioned = 1,

    /// <summary>
    /// Provisioning attempt failed
    /// </summary>
    [Description("Provisioning Failed")]
    Failed = 2,

    /// <summary>
    /// Certificate has been revoked - device cannot connect
    /// </summary>
    [Description("Certificate Revoked")]
    Revoked = 3,

    /// <summary>
    /// Certificate is approaching expiration
    /// </summary>
    [Description("Pending Renewal")]
    PendingRenewal = 4,

    /// <summary>
    /// Device discovered via TR-069 CONNECT event but not yet added to pool
    /// </summary>
    [Description("Discovered")]
    Discovered = 5,

    /// <summary>
    /// Device has been added to the pool and assigned to a customer
    /// </summary>
    [Description("Allocated")]
    Allocated = 10,

    /// <summary>
    /// Device has been decommissioned
    /// </summary>
    [Description("Decommissioned")]
    Decommissioned = 11
}
