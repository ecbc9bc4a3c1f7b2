// Stands in for MAUI's Mac Catalyst application delegate. FinishedLaunching builds the MauiApp from
// CreateMauiApp, makes this the platform application, creates the Application from the services,
// asks it for its Window and shows that window: the window gets a handler whose platform view is a
// UIWindow that becomes the key window, and is told it was created and activated. OpenUrl completes
// a pending WebAuthenticator sign-in when the URL is its callback.
using Foundation;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.Hosting;
using Stubs.MacHost;
using UIKit;

namespace Microsoft.Maui;

public abstract class MauiUIApplicationDelegate : UIResponder, IUIApplicationDelegate, IPlatformApplication
{
    public IServiceProvider Services { get; protected set; } = null!;

    /// <summary>
    /// Explicit, so that in a delegate subclass the name Application still means the MAUI
    /// Application class (as in Application.Current).
    /// </summary>
    IApplication IPlatformApplication.Application => _application;

    private IApplication _application = null!;

    protected abstract MauiApp CreateMauiApp();

    public virtual bool FinishedLaunching(UIApplication application, NSDictionary? launchOptions)
    {
        var mauiApp = CreateMauiApp();
        Services = mauiApp.Services;
        IPlatformApplication.Current = this;

        var applicationContext = new MauiContext(Services);
        _application = Services.GetRequiredService<IApplication>();
        new HostApplicationHandler(application).Attach(_application, applicationContext);

        var window = _application.CreateWindow(new ActivationState(applicationContext));
        var windowContext = new MauiContext(new WindowServices(Services));
        var windowHandler = new HostWindowHandler();
        windowHandler.Attach(window, windowContext);
        application.KeyWindow = windowHandler.PlatformView;
        AppKitHost.AddWindow(windowHandler.PlatformView);

        window.Created();
        window.Activated();
        windowHandler.Show();
        return true;
    }

    public virtual bool OpenUrl(UIApplication application, NSUrl url, NSDictionary options)
    {
        return url.AbsoluteString != null && HostWebAuthenticator.Instance.TryComplete(url.AbsoluteString);
    }
}
