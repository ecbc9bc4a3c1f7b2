using System.Text.Json.Serialization;

namespace DataModels.Models.Supervisor;

/// <summary>
/// Refrigeration monitoring settings
/// </summary>
public class RefrigerationSettings : ApplicationSettings
{
    /// <summary>
    /// BLE beacon settings
    /// </summary>
    [JsonPropertyName("bleBeacon")]
    public BleBeaconSettings BleBeacon { get; set; } = new();

    /// <summary>
    /// Fridge temperature loggers connected via RS485
    /// </summary>
    [JsonPropertyName("fridgeRS485")]
    public List<FridgeRS485Profile> FridgeRS485 { get; set; } = [];

    /// <summary>
    /// Temperature thresholds for compliance and alarms
    /// </summary>
    [JsonPropertyName("temperatureThresholds")]
    public TemperatureThresholds TemperatureThresholds { get; set; } = new();

    /// <summary>
    /// Sensor reading interval in seconds
    /// </summary>
    [JsonPropertyName("sensorReadingIntervalSeconds")]
    public int SensorReadingIntervalSeconds { get; set; } = 60;
}

/// <summary>
/// Temperature threshold configuration
/// </summary>
public class TemperatureThresholds
{
    /// <summary>
    /// Minimum temperature warning threshold in Celsius
    /// </summary>
    [JsonPropertyName("warningLowCelsius")]
    public double WarningLowCelsius { get; set; }

    /// <summary>
    /// Minimum temperature critical threshold in Celsius
    /// </summary>
    [JsonPropertyName("criticalLowCelsius")]
    public double CriticalLowCelsius { get; set; } = -20.0;

    /// <summary>
    /// Maximum temperature warning threshold in Celsius
    /// </summary>
    [JsonPropertyName("warningHighCelsius")]
    public double WarningHighCelsius { get; set; } = 8.0;

    /// <summary>
    /// Maximum temperature critical threshold in Celsius
    /// </summary>
    [JsonPropertyName("criticalHighCelsius")]
    public double CriticalHighCelsius { get; set; } = 15.0;

    /// <summary>
    /// Time window in minutes (alarm only after sustained breach)
    /// </summary>
    [JsonPropertyName("timeWindowMinutes")]
    public int TimeWindowMinutes { get; set; } = 15;
}
