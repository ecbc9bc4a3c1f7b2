namespace Softphone.Shared.Services.Interfaces;

/// <summary>An audio input or output the platform audio service lists.</summary>
public class AudioDevice
{
    public string Id { get; set; } = string.Empty;
    public string Name { get; set; } = string.Empty;
    public AudioRoute Route { get; set; }
    public AudioDeviceDirection Direction { get; set; }
}
