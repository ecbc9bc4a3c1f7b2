// Stands in for the ways macOS and its user reach a running app from outside: opening a link with
// it, system notifications such as sleep and wake, and clicks on the app's window and menu-bar
// item. Each line on standard input is one event, run on the main loop:
//   choose N clicks button N of the alert on screen; type TEXT fills a prompt's text field;
//   close-window clicks the main window's close button;
//   click-status-item clicks the app's menu-bar status item;
//   any other line with a ':' is a URL (tel:5551234, beacon://...) handed to the app delegate's
//   OpenUrl;
//   any other word is a notification name, posted to NSWorkspace's notification center when it
//   starts with NSWorkspace (NSWorkspaceWillSleepNotification, NSWorkspaceDidWakeNotification),
//   else to NSNotificationCenter.DefaultCenter.
// The end of standard input ends nothing: the app keeps running.
using Foundation;
using UIKit;

namespace Stubs.MacHost;

internal static class SystemEvents
{
    public static void Start(MainLoop loop, UIApplication application)
    {
        var reader = new Thread(() =>
        {
            string? line;
            while ((line = Console.In.ReadLine()) != null)
            {
                var text = line.Trim();
                if (text.Length == 0)
                    continue;
                loop.Post(() => Deliver(application, text));
            }
        })
        {
            IsBackground = true,
            Name = "MacHost system events",
        };
        reader.Start();
    }

    private static void Deliver(UIApplication application, string text)
    {
        if (text.StartsWith("choose ") || text.StartsWith("type "))
        {
            var alert = HostAlerts.Shown;
            if (alert == null)
                Console.WriteLine("[MacHost] no alert is shown");
            else if (text.StartsWith("type "))
                alert.TextFieldText = text[5..];
            else if (int.TryParse(text[7..], out var index) && index >= 0 && index < alert.Actions.Length)
                alert.Choose(index);
            else
                Console.WriteLine($"[MacHost] the alert has no button {text[7..]}");
        }
        else if (text == "close-window")
        {
            AppKitHost.CloseWindow();
        }
        else if (text == "click-status-item")
        {
            AppKitHost.ClickStatusItem();
        }
        else if (text.Contains(':'))
        {
            Console.WriteLine($"[MacHost] opening URL with the app: {text}");
            application.Delegate?.OpenUrl(application, new NSUrl(text), new NSDictionary());
        }
        else
        {
            Console.WriteLine($"[MacHost] posting notification: {text}");
            var center = text.StartsWith("NSWorkspace") ? AppKitHost.WorkspaceCenter : NSNotificationCenter.DefaultCenter;
            center.PostNotificationName(text, null);
        }
    }
}
