/*
 * Builds a tappable rounded button from a Border that holds a centred horizontal row with an
 * optional icon followed by a text label. Each bindable property's change callback pushes the new
 * value onto the inner label, the icon, the tap recognizer or the border's own stroke shape, so
 * the getters return the stored bindable value rather than reading it back from the children. A
 * tap on the border runs the bound Command with CommandParameter through the recognizer and also
 * raises Clicked.
 */
namespace Softphone.Mobile.Core.Controls;

public class StyledButton : Border
{
    /// <summary>
    /// The change callbacks do not run for a property's default value, so each default here (empty
    /// text, white, 14, OpenSansSemibold, corner 12, icon 20) is also set directly on the children
    /// in the constructor; changing one default without the other would leave the visuals out of
    /// step with the property.
    /// </summary>
    public static readonly BindableProperty TextProperty = BindableProperty.Create(nameof(Text), typeof(string), typeof(StyledButton), string.Empty, BindingMode.OneWay, propertyChanged: (b, _, v) => ((StyledButton)b)._label.Text = (string)v);
    public static readonly BindableProperty TextColorProperty = BindableProperty.Create(nameof(TextColor), typeof(Color), typeof(StyledButton), Colors.White, BindingMode.OneWay, propertyChanged: (b, _, v) => ((StyledButton)b)._label.TextColor = (Color)v);
    public static readonly BindableProperty FontSizeProperty = BindableProperty.Create(nameof(FontSize), typeof(double), typeof(StyledButton), 14.0, BindingMode.OneWay, propertyChanged: (b, _, v) => ((StyledButton)b)._label.FontSize = (double)v);
    public static readonly BindableProperty FontFamilyProperty = BindableProperty.Create(nameof(FontFamily), typeof(string), typeof(StyledButton), "OpenSansSemibold", BindingMode.OneWay, propertyChanged: (b, _, v) => ((StyledButton)b)._label.FontFamily = (string)v);
    public static readonly BindableProperty FontAttributesProperty = BindableProperty.Create(nameof(FontAttributes), typeof(FontAttributes), typeof(StyledButton), FontAttributes.None, BindingMode.OneWay, propertyChanged: (b, _, v) => ((StyledButton)b)._label.FontAttributes = (FontAttributes)v);
    /// <summary>
    /// The command is handed to the tap recognizer rather than run by this class, so its execution
    /// goes through that recognizer together with CommandParameter.
    /// </summary>
    public static readonly BindableProperty CommandProperty = BindableProperty.Create(nameof(Command), typeof(System.Windows.Input.ICommand), typeof(StyledButton), null, BindingMode.OneWay, propertyChanged: (b, _, v) => ((StyledButton)b)._tapGesture.Command = (System.Windows.Input.ICommand)v);
    public static readonly BindableProperty CommandParameterProperty = BindableProperty.Create(nameof(CommandParameter), typeof(object), typeof(StyledButton), null, BindingMode.OneWay, propertyChanged: (b, _, v) => ((StyledButton)b)._tapGesture.CommandParameter = v);
    /// <summary>
    /// The icon is shown only while a source is set: assigning null hides it again, leaving the
    /// label alone in the row.
    /// </summary>
    public static readonly BindableProperty IconSourceProperty = BindableProperty.Create(nameof(IconSource), typeof(ImageSource), typeof(StyledButton), null, BindingMode.OneWay, propertyChanged: (b, _, v) => { var btn = (StyledButton)b; btn._icon.Source = (ImageSource)v; btn._icon.IsVisible = v is not null; });
    /// <summary>
    /// A fresh RoundRectangle replaces the stroke shape on each change, and the single int becomes
    /// a uniform radius on all four corners, e.g. 8 gives every corner a radius of 8.
    /// </summary>
    public static readonly BindableProperty CornerRadiusProperty = BindableProperty.Create(nameof(CornerRadius), typeof(int), typeof(StyledButton), 12, BindingMode.OneWay, propertyChanged: (b, _, v) => ((StyledButton)b).StrokeShape = new Microsoft.Maui.Controls.Shapes.RoundRectangle { CornerRadius = new CornerRadius((int)v) });
    /// <summary>
    /// One value drives both width and height, so the icon is always requested as a square, e.g. 24
    /// gives 24 by 24.
    /// </summary>
    public static readonly BindableProperty IconSizeProperty = BindableProperty.Create(nameof(IconSize), typeof(double), typeof(StyledButton), 20.0, BindingMode.OneWay, propertyChanged: (b, _, v) => { var btn = (StyledButton)b; btn._icon.WidthRequest = (double)v; btn._icon.HeightRequest = (double)v; });

    readonly Microsoft.Maui.Controls.Label _label;
    readonly Microsoft.Maui.Controls.Image _icon;
    readonly Microsoft.Maui.Controls.HorizontalStackLayout _content;
    /// <summary>
    /// Kept as a field so the Command and CommandParameter callbacks can reach the same recognizer
    /// that the constructor attaches.
    /// </summary>
    readonly Microsoft.Maui.Controls.TapGestureRecognizer _tapGesture;

    /// <summary>
    /// Raised on every tap, alongside any bound Command, with this button as sender and empty event
    /// arguments.
    /// </summary>
    public event EventHandler Clicked;

    public string Text
    {
        get => (string)GetValue(TextProperty);
        set => SetValue(TextProperty, value);
    }

    public Color TextColor
    {
        get => (Color)GetValue(TextColorProperty);
        set => SetValue(TextColorProperty, value);
    }

    public double FontSize
    {
        get => (double)GetValue(FontSizeProperty);
        set => SetValue(FontSizeProperty, value);
    }

    public string FontFamily
    {
        get => (string)GetValue(FontFamilyProperty);
        set => SetValue(FontFamilyProperty, value);
    }

    public FontAttributes FontAttributes
    {
        get => (FontAttributes)GetValue(FontAttributesProperty);
        set => SetValue(FontAttributesProperty, value);
    }

    public System.Windows.Input.ICommand Command
    {
        get => (System.Windows.Input.ICommand)GetValue(CommandProperty);
        set => SetValue(CommandProperty, value);
    }

    public object CommandParameter
    {
        get => GetValue(CommandParameterProperty);
        set => SetValue(CommandParameterProperty, value);
    }

    public ImageSource IconSource
    {
        get => (ImageSource)GetValue(IconSourceProperty);
        set => SetValue(IconSourceProperty, value);
    }

    public int CornerRadius
    {
        get => (int)GetValue(CornerRadiusProperty);
        set => SetValue(CornerRadiusProperty, value);
    }

    public double IconSize
    {
        get => (double)GetValue(IconSizeProperty);
        set => SetValue(IconSizeProperty, value);
    }

    public StyledButton()
    {
        // No outline is drawn; Padding (20, 12) gives 20 on the left and right and 12 on the top
        // and bottom.
        StrokeThickness = 0;
        Padding = new Thickness(20, 12);
        StrokeShape = new Microsoft.Maui.Controls.Shapes.RoundRectangle { CornerRadius = new CornerRadius(12) };

        // The icon starts hidden because IconSource defaults to null and its callback will not run
        // until a source is assigned.
        _icon = new Microsoft.Maui.Controls.Image
        {
            WidthRequest = 20,
            HeightRequest = 20,
            IsVisible = false,
            VerticalOptions = LayoutOptions.Center
        };

        _label = new Microsoft.Maui.Controls.Label
        {
            TextColor = Colors.White,
            FontSize = 14,
            FontFamily = "OpenSansSemibold",
            VerticalTextAlignment = TextAlignment.Center,
            HorizontalTextAlignment = TextAlignment.Center
        };

        // Spacing 8 separates the icon from the label; the icon is added first so it sits to the
        // left of the text.
        _content = new Microsoft.Maui.Controls.HorizontalStackLayout
        {
            HorizontalOptions = LayoutOptions.Center,
            VerticalOptions = LayoutOptions.Center,
            Spacing = 8
        };
        _content.Children.Add(_icon);
        _content.Children.Add(_label);
        Content = _content;

        _tapGesture = new Microsoft.Maui.Controls.TapGestureRecognizer();
        // The handler raises Clicked with the button itself as sender, not the recognizer, so
        // subscribers see the control they attached to.
        _tapGesture.Tapped += (s, e) => Clicked?.Invoke(this, EventArgs.Empty);
        GestureRecognizers.Add(_tapGesture);
    }
}
