namespace DataModels.EntityModels.Platform;

public class RouterNetworkDevice : NetworkDevice
{
}
