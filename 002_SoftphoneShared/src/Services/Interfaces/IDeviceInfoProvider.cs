/*
 * Exposes read-only device and app identity strings, such as the model, OS version and app
 * version.
 */
namespace Softphone.Shared.Services.Interfaces;

public interface IDeviceInfoProvider
{
    string DeviceName { get; }
    string DeviceModel { get; }
    string Manufacturer { get; }
    string OsVersionString { get; }
    string AppVersionString { get; }
    string Idiom { get; }
}
