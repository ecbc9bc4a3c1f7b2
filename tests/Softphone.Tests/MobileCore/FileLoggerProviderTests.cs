/*
 * Checks the mobile file logger: which levels reach app_log.txt, how lines and exceptions are laid
 * out between the start and end banners, and what becomes of a log left by an earlier run. The
 * constructor points XDG_DATA_HOME at a fresh temporary folder. Dispose restores the earlier value
 * and deletes the folder, so each test sees only its own log. Belonging to the device collection
 * keeps these process-wide environment changes from overlapping with other tests.
 */
using Microsoft.Extensions.Logging;
using Softphone.Mobile.Core.Services.Logging;

namespace Softphone.Tests.MobileCore;

/// <summary>
/// The provider writes app_log.txt under the user's local data folder, which on Linux follows
/// XDG_DATA_HOME; each test points that at its own folder.
/// </summary>
[Collection(DeviceCollection.Name)]
public sealed class FileLoggerProviderTests : IDisposable
{
    private readonly string _dir = Directory.CreateTempSubdirectory("filelog").FullName;
    /// <summary>
    /// Captured before the constructor overwrites it. It is null when the variable was unset, and
    /// setting null back in Dispose removes the variable again.
    /// </summary>
    private readonly string? _previousDataHome = Environment.GetEnvironmentVariable("XDG_DATA_HOME");

    public FileLoggerProviderTests() => Environment.SetEnvironmentVariable("XDG_DATA_HOME", _dir);

    public void Dispose()
    {
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", _previousDataHome);
        Directory.Delete(_dir, recursive: true);
    }

    private string LogFile => Path.Combine(_dir, "app_log.txt");

    [Fact]
    public void WritesEntriesAtOrAboveTheMinimumLevel()
    {
        // The provider is disposed before the file is read, so the test can find the closing
        // banner as well.
        using (var provider = new FileLoggerProvider(LogLevel.Information))
        {
            // Only the last dot-separated part of this category, Dialer, appears in the written
            // lines.
            var logger = provider.CreateLogger("Softphone.Mobile.Core.Services.Dialer");
            logger.LogDebug("not written");
            logger.LogWarning("line busy on {Number}", "1001");
            logger.LogError(new InvalidOperationException("boom"), "call failed");
        }

        var text = File.ReadAllText(LogFile);
        // The banner line is 71 equals signs, then a newline, then the start text.
        Assert.StartsWith(new string('=', 71) + "\nApplication Log Started:", text);
        Assert.Contains("[WARN] [Dialer] line busy on 1001\n", text);
        Assert.Contains("[ERRO] [Dialer] call failed\n    Exception: System.InvalidOperationException: boom", text);
        Assert.DoesNotContain("not written", text);
        Assert.Contains("Application Log Ended:", text);
    }

    [Theory]
    [InlineData(100, false)]
    [InlineData(1024 * 1024 + 1, true)]
    public void StartsAFreshFileAndKeepsOnlyALargeOneAsBackup(int previousSize, bool keptAsBackup)
    {
        // The two cases straddle 1 MiB. 100 bytes is far below it, and 1024 * 1024 + 1 = 1048577
        // is one byte over, so only the larger old log is expected to survive as a backup.
        File.WriteAllText(LogFile, new string('x', previousSize));

        // Creating and disposing the provider is enough to replace the old contents with a fresh
        // log.
        using (new FileLoggerProvider()) { }

        Assert.DoesNotContain("xxx", File.ReadAllText(LogFile));
        var backups = Directory.GetFiles(_dir, "app_log_backup_*.txt");
        Assert.Equal(keptAsBackup ? 1 : 0, backups.Length);
        // The single backup keeps the old contents byte for byte.
        if (keptAsBackup)
            Assert.Equal(previousSize, new FileInfo(backups[0]).Length);
    }
}
