using Microsoft.Extensions.Logging;
namespace Softphone.Tests.Desktop;
public sealed class TmpLog : ILoggerProvider, ILogger
{
    public static bool Added;
    public ILogger CreateLogger(string categoryName) => this;
    public void Dispose() { }
    public IDisposable? BeginScope<TState>(TState state) where TState : notnull => null;
    public bool IsEnabled(LogLevel logLevel) => logLevel >= LogLevel.Information;
    public void Log<TState>(LogLevel logLevel, EventId eventId, TState state, Exception? exception, Func<TState, Exception?, string> formatter)
        => Console.WriteLine($"[LOG {logLevel}] {formatter(state, exception)} {exception?.GetType().Name} {exception?.Message}");
}
