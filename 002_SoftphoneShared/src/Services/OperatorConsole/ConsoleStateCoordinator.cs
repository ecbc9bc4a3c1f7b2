using Microsoft.Extensions.Logging;
using DataModels.ApiModels.OperatorConsole;

namespace Softphone.Shared.Services.OperatorConsole;

/// <summary>
/// Keeps the lamp board of one phone system current: fetches the state when started and again
/// each time the live feed says it changed. Fetches never overlap; changes that arrive during a
/// fetch are folded into one more fetch. A state older than the one held is ignored.
/// </summary>
public sealed class ConsoleStateCoordinator
{
    private readonly IConsoleApiClient _api;
    private readonly IConsoleRealtimeService _realtime;
    private readonly ILogger<ConsoleStateCoordinator>? _logger;
    private readonly SemaphoreSlim _fetchGate = new(1, 1);
    private int _dirty;
    private Guid? _phoneSystemId;

    public ConsoleStateCoordinator(
        IConsoleApiClient api,
        IConsoleRealtimeService realtime,
        ILogger<ConsoleStateCoordinator>? logger = null)
    {
        _api = api;
        _realtime = realtime;
        _logger = logger;
        _realtime.StateChanged += OnRealtimeStateChanged;
        _realtime.ConnectedChanged += (_, connected) => ConnectedChanged?.Invoke(this, connected);
    }

    /// <summary>Raised with each newer state.</summary>
    public event EventHandler<ConsoleStateResponse>? StateUpdated;

    /// <summary>The live feed connected or dropped.</summary>
    public event EventHandler<bool>? ConnectedChanged;

    public ConsoleStateResponse? Current { get; private set; }

    /// <summary>
    /// Loads the board of the phone system, then follows its live feed.
    /// </summary>
    public async Task StartAsync(Guid phoneSystemId, CancellationToken cancellationToken = default)
    {
        await StopAsync();
        _phoneSystemId = phoneSystemId;
        Current = null;
        await RefreshAsync(cancellationToken);
        await _realtime.StartAsync(phoneSystemId, cancellationToken);
    }

    public async Task StopAsync()
    {
        _phoneSystemId = null;
        await _realtime.StopAsync();
    }

    /// <summary>
    /// Fetches the board now, or waits for the fetch in flight and fetches once more if needed;
    /// on return the state held was fetched after the call.
    /// </summary>
    public async Task RefreshAsync(CancellationToken cancellationToken = default)
    {
        Interlocked.Exchange(ref _dirty, 1);
        await _fetchGate.WaitAsync(cancellationToken);
        try
        {
            // Callers queued behind one fetch are all served by the next one.
            while (Interlocked.Exchange(ref _dirty, 0) == 1 && _phoneSystemId is { } id)
            {
                var state = await _api.GetStateAsync(id, cancellationToken);
                // A switch of phone system while fetching makes this answer stale.
                if (_phoneSystemId != id || (Current is not null && state.Version < Current.Version))
                {
                    continue;
                }
                Current = state;
                StateUpdated?.Invoke(this, state);
            }
        }
        finally
        {
            _fetchGate.Release();
        }
    }

    private async void OnRealtimeStateChanged(object? sender, EventArgs e)
    {
        try
        {
            await RefreshAsync();
        }
        catch (Exception ex)
        {
            _logger?.LogWarning(ex, "Console state could not be refreshed after a live event");
        }
    }
}
