namespace Softphone.Shared.Services.OperatorConsole;

/// <summary>
/// Live console updates for a phone system.
/// </summary>
public interface IConsoleRealtimeService : IAsyncDisposable
{
    /// <summary>Fires whenever the lamp board should be re-fetched.</summary>
    event EventHandler? StateChanged;

    /// <summary>Fires when the connection state changes.</summary>
    event EventHandler<bool>? ConnectedChanged;

    /// <summary>
    /// Changes to this value are reported through ConnectedChanged.
    /// </summary>
    bool IsConnected { get; }

    /// <summary>
    /// Connects for a single phone system; the StateChanged events that follow are for that system.
    /// </summary>
    Task StartAsync(Guid phoneSystemId, CancellationToken cancellationToken = default);

    /// <summary>
    /// Disconnects the live updates.
    /// </summary>
    Task StopAsync();
}
