// Stands in for the UIKit view controllers, windows and alerts the Mac files use. Presenting a
// controller records it and prints an alert's title and choices to the console, as there is no
// screen; Choose runs the chosen action as a click would.
using CoreGraphics;
using Foundation;

namespace UIKit;

public class UIViewController : UIResponder
{
    public UIView View { get; } = new UIView();

    public UIViewController? PresentedViewController { get; private set; }

    public UIViewController? PresentingViewController { get; private set; }

    public void PresentViewController(UIViewController viewControllerToPresent, bool animated, Action? completionHandler)
    {
        if (PresentedViewController != null)
        {
            Console.WriteLine("[MacHost] present refused: a controller is already presented");
            return;
        }
        PresentedViewController = viewControllerToPresent;
        viewControllerToPresent.PresentingViewController = this;
        if (viewControllerToPresent is UIAlertController alert)
        {
            Console.WriteLine($"[MacHost] alert '{alert.Title}' {alert.Message}: {string.Join(" | ", alert.Actions.Select((a, i) => $"{i}={a.Title}"))}"
                + (alert.TextFieldText != null ? $" (text: '{alert.TextFieldText}')" : string.Empty));
        }
        completionHandler?.Invoke();
    }

    public void DismissViewController(bool animated, Action? completionHandler)
    {
        var presented = PresentedViewController;
        if (presented != null)
        {
            presented.PresentingViewController = null;
            PresentedViewController = null;
        }
        completionHandler?.Invoke();
    }
}

public enum UIAlertControllerStyle : long
{
    ActionSheet,
    Alert,
}

public enum UIAlertActionStyle : long
{
    Default,
    Cancel,
    Destructive,
}

public class UIAlertAction : NSObject
{
    private readonly Action<UIAlertAction>? _handler;

    private UIAlertAction(string title, UIAlertActionStyle style, Action<UIAlertAction>? handler)
    {
        Title = title;
        Style = style;
        _handler = handler;
    }

    public string Title { get; }

    public UIAlertActionStyle Style { get; }

    public static UIAlertAction Create(string title, UIAlertActionStyle style, Action<UIAlertAction>? handler)
    {
        return new UIAlertAction(title, style, handler);
    }

    internal void Run() => _handler?.Invoke(this);
}

public class UIPopoverPresentationController : NSObject
{
    public UIView? SourceView { get; set; }

    public CGRect SourceRect { get; set; }
}

public class UIAlertController : UIViewController
{
    private readonly List<UIAlertAction> _actions = new();

    private UIAlertController(string? title, string? message, UIAlertControllerStyle style)
    {
        Title = title;
        Message = message;
        PreferredStyle = style;
        // Only an action sheet is shown as a popover and needs an anchor.
        PopoverPresentationController = style == UIAlertControllerStyle.ActionSheet ? new UIPopoverPresentationController() : null;
    }

    public string? Title { get; }

    public string? Message { get; }

    public UIAlertControllerStyle PreferredStyle { get; }

    public UIAlertAction[] Actions => _actions.ToArray();

    public UIPopoverPresentationController? PopoverPresentationController { get; }

    /// <summary>
    /// The text in the alert's text field, when it has one.
    /// </summary>
    public string? TextFieldText { get; set; }

    public static UIAlertController Create(string? title, string? message, UIAlertControllerStyle preferredStyle)
    {
        return new UIAlertController(title, message, preferredStyle);
    }

    public void AddAction(UIAlertAction action) => _actions.Add(action);

    /// <summary>
    /// A click on the action at this index: the alert is dismissed and the action's handler runs.
    /// </summary>
    public void Choose(int index)
    {
        PresentingViewController?.DismissViewController(false, null);
        _actions[index].Run();
    }
}

public class UIWindow : UIView
{
    public UIViewController? RootViewController { get; set; }
}
