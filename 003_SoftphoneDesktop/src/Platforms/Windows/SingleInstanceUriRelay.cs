using System;
using System.IO;
using System.IO.Pipes;
using System.Text;
using System.Threading.Tasks;

namespace Softphone.Desktop.Platforms.Windows
{
    /// <summary>
    /// Single-instance activation relay for protocol links. The first instance owns this
    /// per-user pipe; a later launch forwards its URI (tel: or beacon:) to it so the link
    /// is handled by the running instance.
    /// </summary>
    internal static class SingleInstanceUriRelay
    {
        // Named pipe identity — changing this string breaks relay with an
        // already-installed instance.
        private const string PipeName = "BeaconSoftphone_UriRelay_v1";

        private static readonly object _serverLock = new();
        private static Task? _serverLoop;

        /// <summary>
        /// Hands a protocol activation URI to an already-running instance. Returns true when
        /// delivered. Writes exactly one line: the raw URI (tel: or beacon:).
        /// </summary>
        public static bool TrySendToExistingInstance(string uri, int timeoutMs = 5000)
        {
            try
            {
                using var client = new NamedPipeClientStream(
                    ".", PipeName, PipeDirection.Out, PipeOptions.CurrentUserOnly);
                // Connect throws TimeoutException when no server is listening; the caller then
                // gets false and can handle the link itself.
                client.Connect(timeoutMs);
                using var writer = new StreamWriter(client, new UTF8Encoding(false))
                {
                    AutoFlush = true
                };
                writer.WriteLine(uri);
                // Waits until the server has read the bytes, so the process can exit without
                // dropping the URI.
                client.WaitForPipeDrain();
                return true;
            }
            catch (Exception ex)
            {
                StartupCrashLog.Write("UriRelay: could not hand the activation URI to the running instance: " + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Listens for activation URIs forwarded by later launches. Serves until process exit;
        /// each forwarded URI is read on the pipe thread and passed to onUriReceived.
        /// </summary>
        public static void StartServer(Action<string> onUriReceived)
        {
            lock (_serverLock)
            {
                if (_serverLoop is not null)
                    return;

                // The loop is started once per process; later calls, even with a different
                // callback, are ignored.
                _serverLoop = Task.Run(() => ServerLoopAsync(onUriReceived));
            }
        }

        private static async Task ServerLoopAsync(Action<string> onUriReceived)
        {
            while (true)
            {
                try
                {
                    // One pipe instance per connection.
                    using var server = new NamedPipeServerStream(
                        PipeName,
                        PipeDirection.In,
                        maxNumberOfServerInstances: 1,
                        PipeTransmissionMode.Byte,
                        PipeOptions.CurrentUserOnly | PipeOptions.Asynchronous);

                    await server.WaitForConnectionAsync();

                    using var reader = new StreamReader(server, new UTF8Encoding(false));
                    // Only the first line is read; a sender writes exactly one URI per connection.
                    var received = await reader.ReadLineAsync();
                    if (!string.IsNullOrWhiteSpace(received))
                    {
                        StartupCrashLog.Write("UriRelay: received a forwarded activation URI.");
                        // The callback runs on a thread-pool thread, so UI work inside it must be
                        // marshalled to the main thread.
                        onUriReceived(received.Trim());
                    }
                }
                catch (Exception ex)
                {
                    StartupCrashLog.Write("UriRelay: server iteration failed: " + ex.Message);
                    // The pause stops a repeating failure, such as the pipe name being taken, from
                    // spinning the loop and flooding the log.
                    await Task.Delay(1000);
                }
            }
        }
    }
}
