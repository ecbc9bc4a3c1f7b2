// Stands in for the UIKit views, colours and gesture recognizers that the Mac files build.
// There is no screen on this host: views keep the state set on them.
using CoreGraphics;
using Foundation;

namespace UIKit;

public class UIResponder : NSObject
{
}

public class UIColor : NSObject
{
    private UIColor()
    {
    }

    public static UIColor Clear { get; } = new UIColor();
}

public class UIView : UIResponder
{
    private readonly List<UIGestureRecognizer> _recognizers = new();

    public UIView()
    {
    }

    public UIView(CGRect frame) => Frame = frame;

    public CGRect Frame { get; set; }

    public CGRect Bounds => new CGRect(0, 0, Frame.Width, Frame.Height);

    /// <summary>
    /// This starts false in this stub, while a UIKit view starts with user interaction enabled.
    /// </summary>
    public bool UserInteractionEnabled { get; set; }

    public UIColor? BackgroundColor { get; set; }

    public UIColor? TintColor { get; set; }

    public UIGestureRecognizer[]? GestureRecognizers => _recognizers.Count == 0 ? null : _recognizers.ToArray();

    public void AddGestureRecognizer(UIGestureRecognizer gestureRecognizer) => _recognizers.Add(gestureRecognizer);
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

public abstract class UIGestureRecognizer : NSObject
{
}

public class UITapGestureRecognizer : UIGestureRecognizer
{
    /// <summary>
    /// The action is dropped here, whereas UIKit runs it on each recognised tap.
    /// </summary>
    public UITapGestureRecognizer(Action action)
    {
    }
}
