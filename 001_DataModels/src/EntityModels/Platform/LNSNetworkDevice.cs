namespace DataModels.EntityModels.Platform;

/// <summary>
/// An L2TP network server.
/// </summary>
public class LNSNetworkDevice : NetworkDevice
{
}
