namespace Softphone.Shared.Services.Interfaces;

/// <summary>
/// Output route for call audio.
/// </summary>
public enum AudioRoute
{
    /// <summary>
    /// Earpiece is 0 and is the default route for an unset value.
    /// </summary>
    Earpiece = 0,
    Speaker = 1,
    Bluetooth = 2,
    Wired = 3,
    BuiltIn = 4
}
