namespace DataModels.ApiModels.ServiceBus;

/// <summary>
/// The kind of end-customer connectivity service a mobile or hybrid phone
/// system carries voice over - a broadband line, a mobile SIM, an Ethernet
/// circuit or similar.
/// </summary>
public enum ConnectivityServiceType
{
    /// <summary>
    /// The values start at 1, so a default 0 is not a member and marks an unset field.
    /// </summary>
    Broadband = 1,
    Sim = 2,
    Ethernet = 3,
}
