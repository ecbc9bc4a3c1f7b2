using Microsoft.Win32;
using Softphone.Desktop.Services.Interfaces;
using System.IO;

namespace Softphone.Desktop.Platforms.Windows
{
    /// <summary>
    /// Registers/unregisters two URL protocol handlers for the Desktop SoftPhone:
    ///   • tel:    — dials a phone number when a tel: link is clicked.
    ///   • beacon: — starts device onboarding (provisioning deep link).
    /// Both are per-user (HKCU) handlers whose command is `"{exe}" "%1"`.
    /// </summary>
    public class ProtocolRegistrationService : IProtocolRegistrationService
    {
        private const string TelProtocolName = "tel";
        private const string BeaconProtocolName = "beacon";
        private const string AppName = "Beacon Desktop SoftPhone";

        /// <summary>
        /// Gets the full path to the current executable
        /// </summary>
        private static string GetExecutablePath()
        {
            string? exePath = Environment.ProcessPath;
            if (string.IsNullOrEmpty(exePath))
            {
                // Fallback when the process path is unavailable
                exePath = Path.Combine(AppContext.BaseDirectory, "Softphone.Desktop.exe");
            }

            return exePath;
        }

        /// <summary>
        /// Checks if this application is currently registered as the tel: handler
        /// </summary>
        public bool IsTelProtocolHandler() => IsProtocolHandler(TelProtocolName);

        /// <summary>
        /// Checks if this application is currently registered as the beacon: handler
        /// </summary>
        public bool IsBeaconProtocolHandler() => IsProtocolHandler(BeaconProtocolName);

        private bool IsProtocolHandler(string protocolName)
        {
            try
            {
                using var key = Registry.CurrentUser.OpenSubKey(
                    $@"Software\Classes\{protocolName}\shell\open\command");

                if (key == null)
                    return false;

                var value = key.GetValue(null) as string;
                if (string.IsNullOrEmpty(value))
                    return false;

                // Check if the path contains our executable
                var exePath = GetExecutablePath();
                // This is a substring test, so a command naming this exe path in any form counts
                // as ours, whatever its arguments or quoting.
                return value.Contains(exePath, StringComparison.OrdinalIgnoreCase);
            }
            catch (Exception)
            {
                // If we can't read the registry, assume not registered
                return false;
            }
        }

        /// <summary>
        /// Registers this application as the handler for tel: protocol URIs
        /// </summary>
        /// <returns>True if registration successful, false otherwise</returns>
        public bool RegisterTelProtocol() => RegisterProtocol(TelProtocolName, "Phone Number");

        /// <summary>
        /// Registers this application as the handler for beacon: provisioning deep links
        /// </summary>
        public bool RegisterBeaconProtocol() => RegisterProtocol(BeaconProtocolName, "Provisioning Link");

        private bool RegisterProtocol(string protocolName, string description)
        {
            try
            {
                var exePath = GetExecutablePath();
                // Quoted so Windows passes a single verbatim argument even if the
                // install path (or a %1 URI) ever contains spaces.
                var commandTemplate = $"\"{exePath}\" \"%1\"";

                // Create the protocol key
                using var protocolKey = Registry.CurrentUser.CreateSubKey($@"Software\Classes\{protocolName}");
                if (protocolKey == null)
                    return false;

                // Set protocol metadata
                protocolKey.SetValue(null, $"URL:{protocolName} Protocol - {description}");
                // An empty "URL Protocol" value is what marks the key as a URL protocol for
                // Windows.
                protocolKey.SetValue("URL Protocol", "");
                protocolKey.SetValue("FriendlyName", AppName);

                // Set default icon
                using var iconKey = protocolKey.CreateSubKey("DefaultIcon");
                iconKey?.SetValue(null, $"\"{exePath}\",0");

                // Set the command that Windows will execute
                using var commandKey = protocolKey.CreateSubKey(@"shell\open\command");
                if (commandKey == null)
                    return false;

                // The command key is written last, so a failure before this point does not leave a
                // launch command behind.
                commandKey.SetValue(null, commandTemplate);
                return true;
            }
            catch (UnauthorizedAccessException)
            {
                // Registry access denied
                return false;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Unregisters this application as the handler for tel: protocol URIs
        /// </summary>
        /// <returns>True if unregistration successful, false otherwise</returns>
        public bool UnregisterTelProtocol() => UnregisterProtocol(TelProtocolName, IsTelProtocolHandler());

        /// <summary>
        /// Unregisters this application as the handler for beacon: provisioning deep links
        /// </summary>
        public bool UnregisterBeaconProtocol() => UnregisterProtocol(BeaconProtocolName, IsBeaconProtocolHandler());

        private bool UnregisterProtocol(string protocolName, bool isCurrentHandler)
        {
            try
            {
                // Another app's handler is left alone; not owning it counts as success, because
                // there is nothing of ours to remove.
                if (!isCurrentHandler)
                    return true;

                // The false argument means a missing key does not throw.
                Registry.CurrentUser.DeleteSubKeyTree($@"Software\Classes\{protocolName}", false);
                return true;
            }
            catch (UnauthorizedAccessException)
            {
                return false;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
