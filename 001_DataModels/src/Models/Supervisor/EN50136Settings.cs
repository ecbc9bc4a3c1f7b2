using System.Text.Json.Serialization;

namespace DataModels.Models.Supervisor;

/// <summary>
/// EN50136 Alarm Transmission System settings
/// </summary>
public class EN50136Settings : ApplicationSettings
{
    /// <summary>
    /// Alarm panel serial profile
    /// </summary>
    [JsonPropertyName("alarmPanel")]
    public AlarmPanelSerialProfile? AlarmPanel { get; set; }

    /// <summary>
    /// Pin input profiles for monitoring sensors
    /// </summary>
    [JsonPropertyName("pinInputs")]
    public List<PinInputProfile> PinInputs { get; set; } = [];

    /// <summary>
    /// Test transmission interval in minutes
    /// </summary>
    [JsonPropertyName("testTransmissionIntervalMinutes")]
    public int TestTransmissionIntervalMinutes { get; set; } = 60;
}
