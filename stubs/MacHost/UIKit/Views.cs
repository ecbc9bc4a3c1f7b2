// Stands in for the UIKit views, colours, gesture recognizers and menus that the Mac files build.
// There is no screen on this host: views keep the state set on them, recognizers keep the action
// that a touch would run, and Fire runs it.
using CoreGraphics;
using Foundation;

namespace UIKit;

public class UIResponder : NSObject
{
}

public class UIColor : NSObject
{
    private UIColor(double r, double g, double b, double a)
    {
        Red = r;
        Green = g;
        Blue = b;
        Alpha = a;
    }

    public static UIColor Clear { get; } = new UIColor(0, 0, 0, 0);

    public double Red { get; }

    public double Green { get; }

    public double Blue { get; }

    public double Alpha { get; }
}

public class UIImage : NSObject
{
}

public interface IUIInteraction
{
}

public class UIView : UIResponder
{
    private readonly List<UIGestureRecognizer> _recognizers = new();
    private readonly List<IUIInteraction> _interactions = new();

    public UIView()
    {
    }

    public UIView(CGRect frame) => Frame = frame;

    public CGRect Frame { get; set; }

    public CGRect Bounds => new CGRect(0, 0, Frame.Width, Frame.Height);

    public bool UserInteractionEnabled { get; set; }

    public UIColor? BackgroundColor { get; set; }

    public UIColor? TintColor { get; set; }

    public UIGestureRecognizer[]? GestureRecognizers => _recognizers.Count == 0 ? null : _recognizers.ToArray();

    public IUIInteraction[] Interactions => _interactions.ToArray();

    public void AddGestureRecognizer(UIGestureRecognizer gestureRecognizer)
    {
        gestureRecognizer.View = this;
        _recognizers.Add(gestureRecognizer);
    }

    public void AddInteraction(IUIInteraction interaction) => _interactions.Add(interaction);
}

public enum UITextBorderStyle : long
{
    None,
    Line,
    Bezel,
    RoundedRect,
}

public class UIControl : UIView
{
}

public class UITextField : UIControl
{
    public UIView? InputView { get; set; }

    public UIView? InputAccessoryView { get; set; }

    public UITextBorderStyle BorderStyle { get; set; } = UITextBorderStyle.RoundedRect;
}

public class UIPickerView : UIView
{
}

public enum UIGestureRecognizerState : long
{
    Possible,
    Began,
    Changed,
    Ended,
    Cancelled,
    Failed,
}

public abstract class UIGestureRecognizer : NSObject
{
    public UIGestureRecognizerState State { get; protected set; }

    public UIView? View { get; internal set; }

    internal CGPoint Location { get; set; }

    public CGPoint LocationInView(UIView? view) => Location;

    /// <summary>
    /// What a touch on the view would do: the recognizer's action runs with the given state.
    /// </summary>
    public abstract void Fire(UIGestureRecognizerState state, CGPoint location);
}

public class UITapGestureRecognizer : UIGestureRecognizer
{
    private readonly Action _action;

    public UITapGestureRecognizer(Action action) => _action = action;

    public override void Fire(UIGestureRecognizerState state, CGPoint location)
    {
        State = state;
        Location = location;
        _action();
    }
}

public class UILongPressGestureRecognizer : UIGestureRecognizer
{
    private readonly Action<UILongPressGestureRecognizer> _action;

    public UILongPressGestureRecognizer(Action<UILongPressGestureRecognizer> action) => _action = action;

    public double MinimumPressDuration { get; set; } = 0.5;

    public override void Fire(UIGestureRecognizerState state, CGPoint location)
    {
        State = state;
        Location = location;
        _action(this);
    }
}

public class UIMenuElement : NSObject
{
    protected UIMenuElement(string title) => Title = title;

    public string Title { get; }
}

public class UIAction : UIMenuElement
{
    private readonly Action<UIAction> _handler;

    private UIAction(string title, Action<UIAction> handler) : base(title) => _handler = handler;

    public static UIAction Create(string title, UIImage? image, string? identifier, Action<UIAction> handler)
    {
        return new UIAction(title, handler);
    }

    public void Perform() => _handler(this);
}

public class UIMenu : UIMenuElement
{
    private UIMenu(string title, UIMenuElement[] children) : base(title) => Children = children;

    public UIMenuElement[] Children { get; }

    public static UIMenu Create(string title, UIMenuElement[] children) => new UIMenu(title, children);
}

public interface IUIEditMenuInteractionDelegate
{
}

public class UIEditMenuConfiguration : NSObject
{
    private UIEditMenuConfiguration(NSObject? identifier, CGPoint sourcePoint)
    {
        Identifier = identifier;
        SourcePoint = sourcePoint;
    }

    public NSObject? Identifier { get; }

    public CGPoint SourcePoint { get; }

    public static UIEditMenuConfiguration Create(NSObject? identifier, CGPoint sourcePoint)
    {
        return new UIEditMenuConfiguration(identifier, sourcePoint);
    }
}

public class UIEditMenuInteraction : NSObject, IUIInteraction
{
    public UIEditMenuInteraction(IUIEditMenuInteractionDelegate menuDelegate) => Delegate = menuDelegate;

    public IUIEditMenuInteractionDelegate Delegate { get; }

    /// <summary>
    /// The menu shown is the one the delegate builds for editMenuInteraction:menuForConfiguration:
    /// suggestedActions:, as UIKit asks it.
    /// </summary>
    public UIMenu? PresentedMenu { get; private set; }

    public void PresentEditMenu(UIEditMenuConfiguration configuration)
    {
        var method = (Delegate as NSObject)?.FindExport("editMenuInteraction:menuForConfiguration:suggestedActions:");
        PresentedMenu = method?.Invoke(Delegate, new object[] { this, configuration, Array.Empty<UIMenuElement>() }) as UIMenu;
    }
}
