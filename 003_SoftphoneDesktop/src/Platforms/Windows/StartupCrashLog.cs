using System;
using System.IO;

namespace Softphone.Desktop.Platforms.Windows
{
    /// <summary>
    /// Start-up log for the Windows head: lines written before logging is set up (single-instance
    /// relay, protocol activation) are appended to startup.log in the app's data folder.
    /// </summary>
    internal static class StartupCrashLog
    {
        public static void Write(string message)
        {
            try
            {
                string folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "BeaconSoftphone");
                Directory.CreateDirectory(folder);
                File.AppendAllText(Path.Combine(folder, "startup.log"), $"{DateTime.UtcNow:O} {message}{Environment.NewLine}");
            }
            catch (IOException)
            {
                // Nothing to report to this early; the line is dropped.
            }
        }
    }
}
