/*
 * Audio routes numbered implicitly 0 to 4; Earpiece is the default.
 */
namespace DataModels.Enums;

public enum AudioRoute
{
    Earpiece,
    Speaker,
    Bluetooth,
    Headphones,
    WiredHeadset
}
