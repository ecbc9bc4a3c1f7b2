using Microsoft.Extensions.Logging;

namespace Softphone.Shared.Services.Logging;

/// <summary>
/// Logger provider that hands every line at or above its level to the <see cref="RemoteLogService"/>.
/// It is created before the container is built, so the service is attached later through
/// <see cref="SetRemoteLogService"/>; until then lines are not kept.
/// </summary>
public sealed class RemoteLoggerProvider : ILoggerProvider
{
    private readonly LogLevel _minimumLevel;
    private RemoteLogService? _service;

    public RemoteLoggerProvider(LogLevel minimumLevel)
    {
        _minimumLevel = minimumLevel;
    }

    public void SetRemoteLogService(RemoteLogService service) => _service = service;

    public ILogger CreateLogger(string categoryName) => new RemoteLogger(this, categoryName);

    public void Dispose() => _service = null;

    private sealed class RemoteLogger : ILogger
    {
        private readonly RemoteLoggerProvider _provider;
        private readonly string _category;

        public RemoteLogger(RemoteLoggerProvider provider, string category)
        {
            _provider = provider;
            _category = category;
        }

        public IDisposable? BeginScope<TState>(TState state) where TState : notnull => null;

        public bool IsEnabled(LogLevel logLevel) =>
            logLevel != LogLevel.None && logLevel >= _provider._minimumLevel && _provider._service?.IsStreaming == true;

        public void Log<TState>(LogLevel logLevel, EventId eventId, TState state, Exception? exception, Func<TState, Exception?, string> formatter)
        {
            if (!IsEnabled(logLevel))
            {
                return;
            }
            _provider._service?.Enqueue(logLevel, _category, formatter(state, exception), exception);
        }
    }
}
