namespace DataModels.EntityModels.Platform;

public class LNSNetworkDevice : NetworkDevice
{
}
