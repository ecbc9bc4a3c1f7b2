namespace Softphone.Desktop.Services.Interfaces;

/// <summary>
/// Service for registering and unregistering the tel: protocol handler.
/// On macOS, this uses Launch Services to register the bundle as a protocol handler.
/// </summary>
public interface IProtocolRegistrationService
{
    /// <summary>
    /// Checks if this application is currently the registered tel: protocol handler.
    /// </summary>
    bool IsTelProtocolHandler();

    /// <summary>
    /// Registers this application as the tel: protocol handler.
    /// On macOS, calls LSSetDefaultHandlerForURLScheme.
    /// </summary>
    /// <returns>True if registration was successful.</returns>
    bool RegisterTelProtocol();

    /// <summary>
    /// Unregisters this application as the tel: protocol handler.
    /// Clears the default handler registration if we own it.
    /// </summary>
    /// <returns>True if unregistration was successful.</returns>
    bool UnregisterTelProtocol();

    /// <summary>
    /// Checks if this application is currently the registered beacon: protocol handler.
    /// </summary>
    bool IsBeaconProtocolHandler();

    /// <summary>
    /// Registers this application as the beacon: protocol handler.
    /// </summary>
    /// <returns>True if registration was successful.</returns>
    bool RegisterBeaconProtocol();

    /// <summary>
    /// Unregisters this application as the beacon: protocol handler.
    /// </summary>
    /// <returns>True if unregistration was successful.</returns>
    bool UnregisterBeaconProtocol();
}
