namespace DataModels.EntityModels.Platform;

/// <summary>
/// A switch.
/// </summary>
public class SwitchNetworkDevice : NetworkDevice
{
}
