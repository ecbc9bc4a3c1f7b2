namespace DataModels.ApiModels.ServiceBus;

/// <summary>
/// The call-leg state the media gateway was walking for an extension, derived
/// by CallStateMonitor from its inbound/outbound call-state journey events.
///
/// <para>
/// <see cref="Unknown"/> is also used when a status change arrives from a
/// device whose peer is not registered in this cluster's
/// phone_system_routing_snapshot (its peer is a trunk, or a cross-instance
/// device) - there is no valid internal peer address to monitor, so
/// CallStateMonitor does not wake, and the extension's call status is simply
/// not updated by that particular signal.
/// </para>
/// </summary>
public enum ExtensionCallStatus
{
    /// <summary>
    /// Unknown is 0 and is the default. The following members number 1 to 5 by position, so keep
    /// the order.
    /// </summary>
    Unknown = 0,
    Idle,
    Ringing,
    Calling,
    Connected,
    Held
}
