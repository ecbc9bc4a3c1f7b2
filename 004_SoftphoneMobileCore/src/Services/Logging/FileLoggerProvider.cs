/*
 * Writes Microsoft.Extensions.Logging output to one text file, app_log.txt, under the local
 * application data folder, or under the temp folder if building that path throws. The provider's
 * constructor starts the file fresh on each run. A file over 1 MB is moved to a timestamped
 * backup, and all but the three newest backups are deleted; a smaller file is deleted outright. A
 * header is then written. CreateLogger hands out one cached FileLogger per category, all sharing
 * the provider's path, level and lock, so their per-line appends and the footer written by Dispose
 * never interleave. File errors are swallowed so logging can't break the app.
 */
using System.Collections.Concurrent;
using Microsoft.Extensions.Logging;

namespace Softphone.Mobile.Core.Services.Logging;

/// <summary>
/// Custom logger provider that writes logs to a file
/// </summary>
public sealed class FileLoggerProvider : ILoggerProvider
{
    /// <summary>
    /// Fixed in the constructor and copied into each FileLogger, which appends to it directly.
    /// </summary>
    private readonly string _logFilePath;
    private readonly LogLevel _minLevel;
    /// <summary>
    /// Caches one logger per category name so repeated CreateLogger calls for the same category
    /// return the same instance.
    /// </summary>
    private readonly ConcurrentDictionary<string, FileLogger> _loggers = new();
    /// <summary>
    /// Shared by every FileLogger and by Dispose, so whole lines and the footer are appended one at
    /// a time across threads.
    /// </summary>
    private readonly object _writeLock = new();
    private bool _disposed;

    /// <summary>
    /// Create a new file logger provider
    /// </summary>
    /// <param name="minLevel">Minimum log level to write</param>
    public FileLoggerProvider(LogLevel minLevel = LogLevel.Information)
    {
        _minLevel = minLevel;
        
        // InitializeLogFile swallows its own errors, so this catch only takes effect when locating
        // the folder or combining the path throws; the temp path is then used without a header
        // being written.
        try
        {
            var commonAppData = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
            _logFilePath = Path.Combine(commonAppData, "app_log.txt");
            InitializeLogFile();
        }
        catch (Exception)
        {
            // If we can't create the log file, use a temp location
            _logFilePath = Path.Combine(Path.GetTempPath(), "app_log.txt");
        }
    }

    private void InitializeLogFile()
    {
        try
        {
            // If log file exists, check size and rotate if needed
            if (File.Exists(_logFilePath))
            {
                var fileInfo = new FileInfo(_logFilePath);
                // Over 1 MB (1,048,576 bytes) the old log is kept as a backup; at or under that
                // size it is simply deleted, so its contents are lost.
                if (fileInfo.Length > 1024 * 1024) // 1MB
                {
                    // Move old log to backup
                    var backupPath = _logFilePath.Replace(".txt", $"_backup_{DateTime.Now:yyyyMMdd_HHmmss}.txt");
                    File.Move(_logFilePath, backupPath);
                    
                    // Clean up old backups (keep only 3 most recent)
                    CleanupOldBackups();
                }
                else
                {
                    // Clear existing log file
                    File.Delete(_logFilePath);
                }
            }
            
            // The char '=' plus 70 more gives a rule of 71 '=' characters framing the header.
            var header = $"{'='}{new string('=', 70)}\n" +
                        $"Application Log Started: {DateTime.Now:yyyy-MM-dd HH:mm:ss.fff}\n" +
                        $"OS: {Environment.OSVersion}\n" +
                        $"Log File: {_logFilePath}\n" +
                        $"Min Log Level: {_minLevel}\n" +
                        $"{'='}{new string('=', 70)}\n\n";
            
            // WriteAllText creates the file anew, so each run's log begins with only this header.
            File.WriteAllText(_logFilePath, header);
        }
        catch (Exception)
        {
            // Silently fail - can't do anything if logging fails
        }
    }

    private void CleanupOldBackups()
    {
        try
        {
            var directory = Path.GetDirectoryName(_logFilePath);
            // With no directory part there is nothing to search, so cleanup is skipped.
            if (string.IsNullOrEmpty(directory)) return;
            
            // Find all backup files
            var backupFiles = Directory.GetFiles(directory, "app_log_backup_*.txt")
                .OrderByDescending(f => File.GetCreationTime(f))
                .ToList();
            
            // Keep only 3 most recent, delete the rest
            var filesToDelete = backupFiles.Skip(3).ToList();
            
            // Backups are sorted newest first by creation time, so Skip(3) leaves the three
            // newest; with five backups the two oldest are deleted.
            foreach (var file in filesToDelete)
            {
                // Each delete is tried on its own so one locked or missing file doesn't stop the
                // rest.
                try
                {
                    File.Delete(file);
                }
                catch
                {
                    // Ignore individual file deletion errors
                }
            }
        }
        catch
        {
            // Ignore cleanup errors
        }
    }

    /// <summary>
    /// Create a logger for a specific category
    /// </summary>
    public ILogger CreateLogger(string categoryName)
    {
        // GetOrAdd may run the factory more than once under a race, but only one logger per
        // category is kept, and all of them share the same path, level and lock.
        return _loggers.GetOrAdd(categoryName, name => new FileLogger(name, _logFilePath, _minLevel, _writeLock));
    }

    /// <summary>
    /// Dispose the logger provider
    /// </summary>
    public void Dispose()
    {
        // The flag makes repeated Dispose calls write the footer only once.
        if (_disposed) return;
        
        _disposed = true;
        
        try
        {
            var footer = $"\n{'='}{new string('=', 70)}\n" +
                        $"Application Log Ended: {DateTime.Now:yyyy-MM-dd HH:mm:ss.fff}\n" +
                        $"{'='}{new string('=', 70)}\n";
            
            // Taken so the footer can't interleave with a line another logger is appending.
            lock (_writeLock)
            {
                File.AppendAllText(_logFilePath, footer);
            }
        }
        catch
        {
            // Silently fail
        }
        
        _loggers.Clear();
    }
}

/// <summary>
/// Logger that writes to a file
/// </summary>
internal sealed class FileLogger : ILogger
{
    private readonly string _categoryName;
    private readonly string _logFilePath;
    private readonly LogLevel _minLevel;
    private readonly object _writeLock;

    public FileLogger(string categoryName, string logFilePath, LogLevel minLevel, object writeLock)
    {
        _categoryName = categoryName;
        _logFilePath = logFilePath;
        _minLevel = minLevel;
        _writeLock = writeLock;
    }

    /// <summary>
    /// Scopes aren't supported; returning null means scope data never reaches the file.
    /// </summary>
    public IDisposable? BeginScope<TState>(TState state) where TState : notnull => null;

    /// <summary>
    /// LogLevel runs Trace &lt; Debug &lt; Information &lt; Warning &lt; Error &lt; Critical, so
    /// with the default Information minimum, Debug and Trace are dropped.
    /// </summary>
    public bool IsEnabled(LogLevel logLevel) => logLevel >= _minLevel;

    public void Log<TState>(LogLevel logLevel, EventId eventId, TState state, Exception? exception, Func<TState, Exception?, string> formatter)
    {
        // Log checks the level itself because callers may invoke it without calling IsEnabled
        // first.
        if (!IsEnabled(logLevel)) return;

        try
        {
            var timestamp = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff");
            var logLevelString = GetLogLevelString(logLevel);
            var message = formatter(state, exception);
            var categoryShort = ShortenCategoryName(_categoryName);
            
            // Lines take the form [timestamp] [INFO] [ClassName] message.
            var logLine = $"[{timestamp}] [{logLevelString}] [{categoryShort}] {message}";
            
            if (exception != null)
            {
                logLine += $"\n    Exception: {exception.GetType().FullName}: {exception.Message}";
                if (!string.IsNullOrEmpty(exception.StackTrace))
                {
                    // Each newline in the stack trace gets four spaces after it, so continuation
                    // lines stay indented under the entry.
                    logLine += $"\n    Stack: {exception.StackTrace.Replace("\n", "\n    ")}";
                }
                // Only the first inner exception's type and message are written, not its stack or
                // any deeper inner exceptions.
                if (exception.InnerException != null)
                {
                    logLine += $"\n    Inner: {exception.InnerException.GetType().FullName}: {exception.InnerException.Message}";
                }
            }
            
            logLine += "\n";
            
            // The file is opened, appended to and closed for every line while the shared lock is
            // held.
            lock (_writeLock)
            {
                File.AppendAllText(_logFilePath, logLine);
            }
        }
        catch
        {
            // Silently fail to avoid breaking the app
        }
    }

    /// <summary>
    /// Four-letter codes keep the level column aligned; None or any other value shows as UNKN.
    /// </summary>
    private static string GetLogLevelString(LogLevel logLevel) => logLevel switch
    {
        LogLevel.Trace => "TRCE",
        LogLevel.Debug => "DBUG",
        LogLevel.Information => "INFO",
        LogLevel.Warning => "WARN",
        LogLevel.Error => "ERRO",
        LogLevel.Critical => "CRIT",
        _ => "UNKN"
    };

    private static string ShortenCategoryName(string categoryName)
    {
        // Split always returns at least one element, so this yields the text after the last dot
        // (Softphone.Mobile.Core.Services.Logging.FileLoggerProvider becomes FileLoggerProvider),
        // or the whole name when there is no dot.
        var parts = categoryName.Split('.');
        return parts.Length > 0 ? parts[^1] : categoryName;
    }
}
