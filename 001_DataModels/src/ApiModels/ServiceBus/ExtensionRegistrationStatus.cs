namespace DataModels.ApiModels.ServiceBus;

/// <summary>
/// The SIP REGISTER state the media gateway reported for an extension,
/// persisted as agent_availability_state.sip_status.
/// </summary>
public enum ExtensionRegistrationStatus
{
    /// <summary>
    /// Unknown is 0, Registered is 1 and Unregistered is 2. The order is persisted.
    /// </summary>
    Unknown = 0,
    Registered,
    Unregistered
}
