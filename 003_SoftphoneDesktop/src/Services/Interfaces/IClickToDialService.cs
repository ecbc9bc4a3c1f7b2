
namespace Softphone.Desktop.Services.Interfaces;

/// <summary>
/// Service that listens for HTTP requests to initiate outbound calls.
/// Allows external applications (EspoCRM, browser extensions) to trigger calls.
/// </summary>
public interface IClickToDialService
{
    /// <summary>
    /// Gets whether the service is currently listening for requests.
    /// </summary>
    bool IsRunning { get; }

    /// <summary>
    /// Gets the current listening port.
    /// Returns 0 if not running.
    /// </summary>
    int Port { get; }

    /// <summary>
    /// Event raised when a dial request is received.
    /// </summary>
    event EventHandler<DialRequestEventArgs>? DialRequestReceived;

    /// <summary>
    /// Starts the HTTP listener on the specified port.
    /// </summary>
    /// <param name="port">Port to listen on.</param>
    Task StartAsync(int port);

    /// <summary>
    /// Stops the HTTP listener.
    /// </summary>
    Task StopAsync();
}
