// Stands in for UIKit's UIApplication and UIApplicationMain on Mac Catalyst. Main creates the app
// delegate, calls FinishedLaunching on the main thread, and runs the main loop until the process is
// told to stop (Ctrl+C / SIGTERM). What the system or the user would send the running app arrives
// as lines on standard input (see Stubs.MacHost.SystemEvents).
using Foundation;
using Stubs.MacHost;

namespace UIKit;

public interface IUIApplicationDelegate
{
    bool FinishedLaunching(UIApplication application, NSDictionary? launchOptions);

    bool OpenUrl(UIApplication application, NSUrl url, NSDictionary options);
}

public class UIApplicationOpenUrlOptions : NSDictionary
{
}

public class UIApplication : UIResponder
{
    private static UIApplication? _shared;

    public static UIApplication SharedApplication => _shared ??= new UIApplication();

    public IUIApplicationDelegate? Delegate { get; set; }

    public UIWindow? KeyWindow { get; set; }

    /// <summary>
    /// Opening a URL means asking the system to hand it to the app that handles its scheme; here
    /// it is printed, and reported as opened.
    /// </summary>
    public void OpenUrl(NSUrl url, UIApplicationOpenUrlOptions options, Action<bool>? completion)
    {
        Console.WriteLine($"[MacHost] open URL: {url.AbsoluteString}");
        completion?.Invoke(true);
    }

    /// <summary>
    /// Does not return: the process ends when the main loop stops. Arguments that are URLs are
    /// handed to OpenUrl after launch, as the system does with links a Mac app is opened with.
    /// </summary>
    public static void Main(string[] args, string? principalClassName, Type? delegateClass)
    {
        var loop = MainLoop.Current;
        HostServices.Install(loop);
        AppKitHost.Install(delegateClass!.Assembly);

        var application = SharedApplication;
        var appDelegate = (IUIApplicationDelegate)Activator.CreateInstance(delegateClass!)!;
        application.Delegate = appDelegate;

        loop.Post(() => appDelegate.FinishedLaunching(application, null));
        foreach (var arg in args.Where(a => a.Contains(':')))
            loop.Post(() => appDelegate.OpenUrl(application, new NSUrl(arg), new NSDictionary()));

        using var sigint = System.Runtime.InteropServices.PosixSignalRegistration.Create(
            System.Runtime.InteropServices.PosixSignal.SIGINT, c => { c.Cancel = true; loop.Stop(); });
        using var sigterm = System.Runtime.InteropServices.PosixSignalRegistration.Create(
            System.Runtime.InteropServices.PosixSignal.SIGTERM, c => { c.Cancel = true; loop.Stop(); });
        SystemEvents.Start(loop, application);

        loop.Run();
        Console.WriteLine("[MacHost] main loop stopped");
        Environment.Exit(0);
    }
}
