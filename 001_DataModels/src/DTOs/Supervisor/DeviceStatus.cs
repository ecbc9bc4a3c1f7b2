namespace DataModels.DTOs.Supervisor;

/// <summary>
/// Lifecycle of a device <i>instance</i>. An instance does not exist at all until
/// install-serial binding - the case is small because the instance a
/// <i>message</i> refers to already exists by then, so
/// <c>Allocated</c> is a transient state inside binding, not a state a message
/// will ever see.
/// </summary>
public enum DeviceStatus
{
    /// <summary><c>readyforbinding</c> row exists, awaiting the appliance's
    /// install-serial report. No Device is visible to any client yet.</summary>
    Allocated = 0,

    /// <summary>Bound to a concrete install serial and live.</summary>
    Commissioned = 1,

    /// <summary>Retired. NOT a tombstone - "not listed" means "gone", so
    /// retirement is an explicit state and the row stays for history.</summary>
    Decommissioned = 2
}
