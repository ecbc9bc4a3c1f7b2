namespace DataModels.EntityModels.Platform;

public class SwitchNetworkDevice : NetworkDevice
{
}
