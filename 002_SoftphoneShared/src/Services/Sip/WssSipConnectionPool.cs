using Microsoft.Extensions.Logging;

namespace Softphone.Shared.Services.Sip;

/// <summary>
/// Shares one <see cref="WssSipConnection"/> per server endpoint between the engines (accounts)
/// that use it. Each acquire counts a user; the socket is closed when the last one releases it.
/// </summary>
public sealed class WssSipConnectionPool
{
    private readonly ILoggerFactory? _loggerFactory;
    private readonly ILogger<WssSipConnectionPool>? _logger;
    private readonly SemaphoreSlim _gate = new(1, 1);
    private readonly Dictionary<WssEndpointKey, (WssSipConnection Connection, int Users)> _entries = new();

    public WssSipConnectionPool(ILoggerFactory? loggerFactory = null)
    {
        _loggerFactory = loggerFactory;
        _logger = loggerFactory?.CreateLogger<WssSipConnectionPool>();
    }

    /// <summary>
    /// Returns the connection for <paramref name="key"/>, connecting it first when nobody holds
    /// it. Throws when the server cannot be reached.
    /// </summary>
    public async Task<WssSipConnection> AcquireAsync(WssEndpointKey key, CancellationToken cancellationToken = default)
    {
        await _gate.WaitAsync(cancellationToken).ConfigureAwait(false);
        try
        {
            if (_entries.TryGetValue(key, out var entry))
            {
                _entries[key] = (entry.Connection, entry.Users + 1);
                return entry.Connection;
            }

            var connection = new WssSipConnection(key, _loggerFactory);
            await connection.ConnectAsync(cancellationToken).ConfigureAwait(false);
            _entries[key] = (connection, 1);
            _logger?.LogInformation("[WSS-POOL] Connected {Endpoint}", key);
            return connection;
        }
        finally
        {
            _gate.Release();
        }
    }

    /// <summary>Gives back one use of the connection; the last release closes it.</summary>
    public async Task ReleaseAsync(WssEndpointKey key)
    {
        await _gate.WaitAsync().ConfigureAwait(false);
        try
        {
            if (!_entries.TryGetValue(key, out var entry)) return;
            if (entry.Users > 1)
            {
                _entries[key] = (entry.Connection, entry.Users - 1);
                return;
            }
            _entries.Remove(key);
            entry.Connection.Close();
            _logger?.LogInformation("[WSS-POOL] Closed {Endpoint}", key);
        }
        finally
        {
            _gate.Release();
        }
    }
}
