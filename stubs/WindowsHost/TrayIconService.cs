// Stands in for the Windows head's tray icon (a notification-area icon of the Windows shell, which is
// in no file here): only the member CallCoordinatorService calls. There is no Windows shell on this
// host, so the balloon it would show is written to the console.
namespace Softphone.Desktop.Platforms.Windows;

public class TrayIconService
{
    public void ShowIncomingCallNotification(string callerName, string callerNumber) =>
        Console.WriteLine($"[WindowsHost] tray notification: Incoming call from {callerName} ({callerNumber})");
}
