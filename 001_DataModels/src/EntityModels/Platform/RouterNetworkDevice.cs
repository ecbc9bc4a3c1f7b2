namespace DataModels.EntityModels.Platform;

/// <summary>
/// A router.
/// </summary>
public class RouterNetworkDevice : NetworkDevice
{
}
