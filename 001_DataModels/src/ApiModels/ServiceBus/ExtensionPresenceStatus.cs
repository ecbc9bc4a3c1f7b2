namespace DataModels.ApiModels.ServiceBus;

/// <summary>
/// The Microsoft Teams presence state mirrored onto an extension - the
/// Javascript enum pushed to the media gateway's UpdateAvailability method,
/// persisted as agent_availability_state.availability_status.
/// </summary>
public enum ExtensionPresenceStatus
{
    /// <summary>
    /// Unknown is 0. The others number 1 to 4 by position, and that order is what gets persisted.
    /// </summary>
    Unknown = 0,
    Available,
    DoNotDisturb,
    Away,
    Busy
}
