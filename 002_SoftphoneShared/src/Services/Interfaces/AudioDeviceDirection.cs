namespace Softphone.Shared.Services.Interfaces;

/// <summary>
/// Direction of an audio device.
/// </summary>
public enum AudioDeviceDirection
{
    /// <summary>
    /// Input is 0 and is therefore the default direction.
    /// </summary>
    Input = 0,
    Output = 1
}
