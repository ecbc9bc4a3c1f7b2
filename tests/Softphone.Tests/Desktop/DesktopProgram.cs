using System.Diagnostics;
using System.Net.Http;
using System.Reflection;
using Microsoft.Maui;
using Microsoft.Maui.ApplicationModel;
using Softphone.Tests.Sip;

namespace Softphone.Tests.Desktop;

[CollectionDefinition(Name, DisableParallelization = true)]
public class DesktopProgramCollection : ICollectionFixture<DesktopProgram>
{
    public const string Name = "Desktop program";
}

/// <summary>
/// The desktop program, started once in this process the way its users start it: Program.Main on
/// its own main thread (on the Mac host stand-in), with a fresh home folder, the control server's
/// two environment variables, and the local portal and SIP servers its settings point at.
/// </summary>
public sealed class DesktopProgram
{
    public const string ControlKey = "test-control-key";
    public static readonly int ControlPort = FreePort();

    public DesktopProgram()
    {
        Home = Directory.CreateTempSubdirectory("softphone-desktop-").FullName;
        Directory.CreateDirectory(Path.Combine(Home, ".local/share"));
        Environment.SetEnvironmentVariable("HOME", Home);
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", null);
        Environment.SetEnvironmentVariable("BEACON_CONTROL_API", "1");
        Environment.SetEnvironmentVariable("BEACON_CONTROL_KEY", ControlKey);
        Environment.SetEnvironmentVariable("BEACON_CONTROL_PORT", ControlPort.ToString());
        Environment.SetEnvironmentVariable("MACHOST_MICROPHONE", null);
        StartServers();

        var main = typeof(Softphone.Desktop.Program).GetMethod("Main", BindingFlags.NonPublic | BindingFlags.Static)!;
        Exception? failed = null;
        new Thread(() =>
        {
            try { main.Invoke(null, new object[] { Array.Empty<string>() }); }
            catch (TargetInvocationException ex) { failed = ex.InnerException; }
        }) { IsBackground = true, Name = "Program.Main" }.Start();
        WaitUntil(() => failed is not null || (Application is not null && File.Exists(DatabasePath)), TimeSpan.FromSeconds(60));
        if (failed is not null) throw new InvalidOperationException("The program did not start.", failed);
    }

    public string Home { get; }

    public string DatabasePath => Path.Combine(Home, ".local/share/BeaconSoftphone/hostedvoice.db");

    public Softphone.Desktop.App? Application => Microsoft.Maui.Controls.Application.Current as Softphone.Desktop.App;

    public IServiceProvider Services => IPlatformApplication.Current!.Services;

    public T Get<T>() where T : notnull => (T)Services.GetService(typeof(T))!;

    /// <summary>Runs work on the program's main thread, as its pages and events do.</summary>
    public Task<T> OnMain<T>(Func<Task<T>> work) => MainThread.InvokeOnMainThreadAsync(work);

    public Task OnMain(Func<Task> work) => MainThread.InvokeOnMainThreadAsync(work);

    public Task OnMain(Action work) => MainThread.InvokeOnMainThreadAsync(work);

    /// <summary>A click on the element that the tap recognizer watches, as the host delivers it.</summary>
    public Task TapAsync(Microsoft.Maui.Controls.TapGestureRecognizer tap) => OnMain(() =>
    {
        typeof(Microsoft.Maui.Controls.TapGestureRecognizer).GetMethod("SendTapped", BindingFlags.NonPublic | BindingFlags.Instance)!
            .Invoke(tap, new object?[] { (Microsoft.Maui.Controls.View)tap.Parent, null });
    });

    /// <summary>Clicks a button of the alert with this title once it is on screen.</summary>
    public async Task ChooseAsync(string title, int button)
    {
        UIKit.UIAlertController? shown = null;
        await WaitUntilAsync(() =>
        {
            shown = OnMain(() => Task.FromResult(TopAlert())).Result;
            return shown?.Title == title;
        });
        await OnMain(() => shown!.Choose(button));
    }

    private static UIKit.UIAlertController? TopAlert()
    {
        var controller = UIKit.UIApplication.SharedApplication.KeyWindow?.RootViewController;
        while (controller?.PresentedViewController != null)
            controller = controller.PresentedViewController;
        return controller as UIKit.UIAlertController;
    }

    /// <summary>The address of a path on the program's control server.</summary>
    public static string Control(string path) => $"http://127.0.0.1:{ControlPort}{path}";

    /// <summary>A client of the control server, with its key.</summary>
    public static HttpClient ControlClient()
    {
        var http = new HttpClient();
        http.DefaultRequestHeaders.Add("X-Softphone-Api-Key", ControlKey);
        return http;
    }

    public static void WaitUntil(Func<bool> condition, TimeSpan timeout)
    {
        var watch = Stopwatch.StartNew();
        while (!condition())
        {
            if (watch.Elapsed > timeout) throw new TimeoutException("The program did not get there in time.");
            Thread.Sleep(100);
        }
    }

    public static async Task WaitUntilAsync(Func<bool> condition, int seconds = 20)
    {
        var watch = Stopwatch.StartNew();
        while (!condition())
        {
            if (watch.Elapsed > TimeSpan.FromSeconds(seconds)) throw new TimeoutException("The program did not get there in time.");
            await Task.Delay(100);
        }
    }

    /// <summary>The local SIP server (stubs/sip-server) and the portal stand-in on the port the settings name.</summary>
    private static void StartServers()
    {
        _ = SipTestServer.RootDirectory; // first read starts the SIP server
        using var http = new HttpClient();
        if (!Answers(http)) Sip.PortalStandIn.Launch("http://127.0.0.1:5080");
    }

    private static bool Answers(HttpClient http)
    {
        try { return http.GetStringAsync("http://127.0.0.1:5080/health").Result == "ok"; }
        catch (AggregateException) { return false; }
    }

    private static int FreePort()
    {
        var listener = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
        listener.Start();
        var port = ((System.Net.IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }
}
