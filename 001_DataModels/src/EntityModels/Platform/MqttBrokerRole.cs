using DataModels.Enums;

namespace DataModels.EntityModels.Platform;

/// <summary>
/// MQTT broker role.
/// </summary>
public class MqttBrokerRole : ServerRole
{
}
