// Stands in for MAUI's Mac Catalyst alert layer: DisplayAlert, DisplayActionSheet and
// DisplayPromptAsync are shown as a UIAlertController presented on the key window's topmost view
// controller, as on the Mac. There is no screen, so the alert is printed with its numbered buttons
// and answered from standard input: "choose N" clicks button N, "type TEXT" fills a prompt's field
// first. MAUI takes these three presenters as keyed services of the window's context.
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Internals;
using UIKit;

namespace Stubs.MacHost;

internal static class HostAlerts
{
    public static Task<bool> ShowAlert(Page page, AlertArguments arguments)
    {
        var alert = UIAlertController.Create(arguments.Title, arguments.Message, UIAlertControllerStyle.Alert);
        if (arguments.Cancel != null)
            alert.AddAction(UIAlertAction.Create(arguments.Cancel, UIAlertActionStyle.Cancel, _ => arguments.SetResult(false)));
        if (arguments.Accept != null)
            alert.AddAction(UIAlertAction.Create(arguments.Accept, UIAlertActionStyle.Default, _ => arguments.SetResult(true)));
        Present(alert);
        return arguments.Result.Task;
    }

    public static Task<string> ShowActionSheet(Page page, ActionSheetArguments arguments)
    {
        var sheet = UIAlertController.Create(arguments.Title, null, UIAlertControllerStyle.ActionSheet);
        if (arguments.Cancel != null)
            sheet.AddAction(UIAlertAction.Create(arguments.Cancel, UIAlertActionStyle.Cancel, _ => arguments.SetResult(arguments.Cancel)));
        if (arguments.Destruction != null)
            sheet.AddAction(UIAlertAction.Create(arguments.Destruction, UIAlertActionStyle.Destructive, _ => arguments.SetResult(arguments.Destruction)));
        foreach (var button in arguments.Buttons ?? Enumerable.Empty<string>())
            sheet.AddAction(UIAlertAction.Create(button, UIAlertActionStyle.Default, _ => arguments.SetResult(button)));
        Present(sheet);
        return arguments.Result.Task;
    }

    public static Task<string> ShowPrompt(Page page, PromptArguments arguments)
    {
        var prompt = UIAlertController.Create(arguments.Title, arguments.Message, UIAlertControllerStyle.Alert);
        prompt.TextFieldText = arguments.InitialValue ?? string.Empty;
        prompt.AddAction(UIAlertAction.Create(arguments.Cancel, UIAlertActionStyle.Cancel, _ => arguments.SetResult(null!)));
        prompt.AddAction(UIAlertAction.Create(arguments.Accept, UIAlertActionStyle.Default, _ => arguments.SetResult(prompt.TextFieldText!)));
        Present(prompt);
        return arguments.Result.Task;
    }

    /// <summary>
    /// The alert on screen, if any: the topmost controller presented on the key window.
    /// </summary>
    public static UIAlertController? Shown => Topmost() as UIAlertController;

    private static void Present(UIAlertController alert)
    {
        var root = Topmost();
        if (root == null)
        {
            Console.WriteLine($"[MacHost] no window to show the alert '{alert.Title}' on");
            return;
        }
        root.PresentViewController(alert, true, null);
    }

    private static UIViewController? Topmost()
    {
        var controller = UIApplication.SharedApplication.KeyWindow?.RootViewController;
        while (controller?.PresentedViewController != null)
            controller = controller.PresentedViewController;
        return controller;
    }
}

/// <summary>
/// The services of a window's context: the app's services, plus the alert presenters under the keys
/// MAUI asks for.
/// </summary>
internal sealed class WindowServices : IServiceProvider, IKeyedServiceProvider
{
    private readonly IServiceProvider _services;

    public WindowServices(IServiceProvider services) => _services = services;

    public object? GetService(Type serviceType) => _services.GetService(serviceType);

    public object? GetKeyedService(Type serviceType, object? serviceKey) => serviceKey switch
    {
        "Microsoft.Maui.Controls.DisplayAlert" when serviceType == typeof(Func<Page, AlertArguments, Task<bool>>) =>
            new Func<Page, AlertArguments, Task<bool>>(HostAlerts.ShowAlert),
        "Microsoft.Maui.Controls.DisplayActionSheet" when serviceType == typeof(Func<Page, ActionSheetArguments, Task<string>>) =>
            new Func<Page, ActionSheetArguments, Task<string>>(HostAlerts.ShowActionSheet),
        "Microsoft.Maui.Controls.DisplayPrompt" when serviceType == typeof(Func<Page, PromptArguments, Task<string>>) =>
            new Func<Page, PromptArguments, Task<string>>(HostAlerts.ShowPrompt),
        _ => (_services as IKeyedServiceProvider)?.GetKeyedService(serviceType, serviceKey),
    };

    public object GetRequiredKeyedService(Type serviceType, object? serviceKey)
    {
        return GetKeyedService(serviceType, serviceKey)
            ?? throw new InvalidOperationException($"No service for type '{serviceType}' has been registered with key '{serviceKey}'.");
    }
}
