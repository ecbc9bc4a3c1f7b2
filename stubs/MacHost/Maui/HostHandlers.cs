// Stands in for MAUI's Mac Catalyst ApplicationHandler, WindowHandler and the handlers of the pages
// and views on screen: they join the MAUI Application, Window, pages and views to their platform
// objects (UIApplication, UIWindow, UIView) and give them the MauiContext they find services through.
using Microsoft.Maui;
using Microsoft.Maui.Handlers;
using UIKit;

namespace Stubs.MacHost;

internal sealed class HostApplicationHandler : ElementHandler<Microsoft.Maui.IApplication, UIApplication>
{
    private readonly UIApplication _application;

    public HostApplicationHandler(UIApplication application)
        : base(new Microsoft.Maui.PropertyMapper<Microsoft.Maui.IApplication, HostApplicationHandler>())
    {
        _application = application;
    }

    protected override UIApplication CreatePlatformElement() => _application;

    public void Attach(Microsoft.Maui.IApplication application, Microsoft.Maui.IMauiContext context)
    {
        SetMauiContext(context);
        SetVirtualView(application);
    }
}

internal sealed class HostWindowHandler : ElementHandler<Microsoft.Maui.IWindow, UIWindow>
{
    private static readonly Microsoft.Maui.PropertyMapper<Microsoft.Maui.IWindow, HostWindowHandler> WindowMapper = new()
    {
        [nameof(Microsoft.Maui.IWindow.Content)] = (handler, window) => handler.ShowContent(),
    };

    private bool _shown;

    public HostWindowHandler()
        : base(WindowMapper)
    {
    }

    /// <summary>
    /// The window is on screen: its page is built down to the page the user sees, and that page
    /// appears. A page set on the window later, a modal page pushed on it and a page its shell
    /// navigates to are shown the same way.
    /// </summary>
    public void Show()
    {
        _shown = true;
        if (VirtualView is Microsoft.Maui.Controls.Window window)
            window.ModalPushed += (_, e) => HostPageHandler.Attach(e.Modal, MauiContext!);
        ShowContent();
    }

    private void ShowContent()
    {
        if (!_shown || VirtualView is not Microsoft.Maui.Controls.Window { Page: { } page })
            return;
        HostPageHandler.Attach(page, MauiContext!);
        if (page is Microsoft.Maui.Controls.Shell shell)
        {
            shell.Navigated -= OnShellNavigated;
            shell.Navigated += OnShellNavigated;
            var content = shell.CurrentItem?.CurrentItem?.CurrentItem;
            if (content != null)
                HostPageHandler.Attach(((Microsoft.Maui.Controls.IShellContentController)content).GetOrCreateContent(), MauiContext!);
        }
        ((Microsoft.Maui.Controls.IPageController)page).SendAppearing();
    }

    /// <summary>
    /// A page the shell navigates to is on screen too.
    /// </summary>
    private void OnShellNavigated(object? sender, Microsoft.Maui.Controls.ShellNavigatedEventArgs e)
    {
        if (sender is Microsoft.Maui.Controls.Shell { CurrentPage: { } current })
            HostPageHandler.Attach(current, MauiContext!);
    }

    protected override UIWindow CreatePlatformElement() => new UIWindow { RootViewController = new UIViewController() };

    public void Attach(Microsoft.Maui.IWindow window, Microsoft.Maui.IMauiContext context)
    {
        SetMauiContext(context);
        SetVirtualView(window);
    }
}

/// <summary>
/// Stands in for the handler of a page on screen and of each view shown in it: its platform view
/// is a UIView. Having a handler is what makes MAUI treat the page as shown (it then delivers the
/// page's alerts); a view placed in a shown page gets one with the page's MauiContext, as the host
/// gives it when the view is placed there.
/// </summary>
internal sealed class HostPageHandler : ViewHandler<Microsoft.Maui.IView, UIView>
{
    public HostPageHandler()
        : base(new Microsoft.Maui.PropertyMapper<Microsoft.Maui.IView, HostPageHandler>(), Commands)
    {
    }

    /// <summary>The view's commands; a view asked to take the focus takes it, as a UIView becomes first responder.</summary>
    private static readonly CommandMapper<Microsoft.Maui.IView, IViewHandler> Commands = new(ViewCommandMapper)
    {
        [nameof(Microsoft.Maui.IView.Focus)] = (_, _, args) => (args as FocusRequest)?.TrySetResult(true),
    };

    protected override UIView CreatePlatformView() => new UIView();

    public static void Attach(Microsoft.Maui.Controls.Page page, Microsoft.Maui.IMauiContext context)
    {
        if (page.Handler != null)
            return;
        Attach((Microsoft.Maui.Controls.VisualElement)page, context);
        foreach (var element in page.GetVisualTreeDescendants())
            AttachView(element, context);
        page.DescendantAdded += (_, e) => AttachView(e.Element, context);
    }

    /// <summary>A view gets a handler when the page it stands in (the nearest one above it) is shown.</summary>
    private static void AttachView(object element, Microsoft.Maui.IMauiContext context)
    {
        if (element is not Microsoft.Maui.Controls.View { Handler: null } view)
            return;
        var parent = view.Parent;
        while (parent is not null and not Microsoft.Maui.Controls.Page)
            parent = parent.Parent;
        if (parent is Microsoft.Maui.Controls.Page { Handler: not null })
            Attach(view, context);
    }

    private static void Attach(Microsoft.Maui.Controls.VisualElement element, Microsoft.Maui.IMauiContext context)
    {
        var handler = new HostPageHandler();
        handler.SetMauiContext(context);
        handler.SetVirtualView(element);
    }
}
