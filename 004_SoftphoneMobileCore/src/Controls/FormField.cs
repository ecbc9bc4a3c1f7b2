/*
 * A captioned, single-line text entry for forms, with a hint line below the input. The caption,
 * the hint and the frame are built by FormParts and start hidden. SetCaption and SetHint show each
 * label only when it has text. Text is kept in sync with the inner Entry by a two-way binding
 * whose source is this control, and the password and keyboard settings are copied straight onto
 * the entry.
 */
namespace Softphone.Mobile.Core.Controls;

/// <summary>
/// Labelled text entry of a form, with an optional hint line under it. <see cref="Text"/> binds
/// two-way by default.
/// </summary>
public class FormField : ContentView
{
    /// <summary>
    /// Goes through SetCaption, so an empty label hides the caption row.
    /// </summary>
    public static readonly BindableProperty LabelProperty =
        BindableProperty.Create(nameof(Label), typeof(string), typeof(FormField),
            propertyChanged: static (b, _, v) => ((FormField)b).SetCaption((string?)v));

    /// <summary>
    /// Has no callback. The constructor's two-way binding keeps this property and the entry's text
    /// equal.
    /// </summary>
    public static readonly BindableProperty TextProperty =
        BindableProperty.Create(nameof(Text), typeof(string), typeof(FormField), defaultBindingMode: BindingMode.TwoWay);

    public static readonly BindableProperty PlaceholderProperty =
        BindableProperty.Create(nameof(Placeholder), typeof(string), typeof(FormField),
            propertyChanged: static (b, _, v) => ((FormField)b)._entry.Placeholder = (string?)v);

    /// <summary>
    /// Goes through SetHint. The hint line appears only while the text is not null or empty.
    /// </summary>
    public static readonly BindableProperty HintTextProperty =
        BindableProperty.Create(nameof(HintText), typeof(string), typeof(FormField),
            propertyChanged: static (b, _, v) => ((FormField)b).SetHint((string?)v));

    public static readonly BindableProperty IsPasswordProperty =
        BindableProperty.Create(nameof(IsPassword), typeof(bool), typeof(FormField), false,
            propertyChanged: static (b, _, v) => ((FormField)b)._entry.IsPassword = (bool)v);

    /// <summary>
    /// The default is Keyboard.Default. The callback copies the keyboard to the entry only when it
    /// changes from that default.
    /// </summary>
    public static readonly BindableProperty KeyboardProperty =
        BindableProperty.Create(nameof(Keyboard), typeof(Keyboard), typeof(FormField), Keyboard.Default,
            propertyChanged: static (b, _, v) => ((FormField)b)._entry.Keyboard = (Keyboard)v);

    public string? Label { get => (string?)GetValue(LabelProperty); set => SetValue(LabelProperty, value); }
    public string? Text { get => (string?)GetValue(TextProperty); set => SetValue(TextProperty, value); }
    public string? Placeholder { get => (string?)GetValue(PlaceholderProperty); set => SetValue(PlaceholderProperty, value); }
    public string? HintText { get => (string?)GetValue(HintTextProperty); set => SetValue(HintTextProperty, value); }
    public bool IsPassword { get => (bool)GetValue(IsPasswordProperty); set => SetValue(IsPasswordProperty, value); }
    /// <summary>
    /// The converter lets XAML give the keyboard as a string name such as Numeric.
    /// </summary>
    [System.ComponentModel.TypeConverter(typeof(Microsoft.Maui.Converters.KeyboardTypeConverter))]
    public Keyboard Keyboard { get => (Keyboard)GetValue(KeyboardProperty); set => SetValue(KeyboardProperty, value); }

    /// <summary>
    /// Written with the full namespace because the Label property hides the type name inside this
    /// class.
    /// </summary>
    private readonly Microsoft.Maui.Controls.Label _caption = FormParts.Caption();
    private readonly Microsoft.Maui.Controls.Label _hint = FormParts.Hint();
    private readonly Entry _entry = new();

    public FormField()
    {
        // Binds to this control rather than to the BindingContext. Typing in the entry updates
        // Text, and setting Text fills the entry.
        _entry.SetBinding(Entry.TextProperty, new Binding(nameof(Text), BindingMode.TwoWay, source: this));
        Content = new VerticalStackLayout { Spacing = 6, Children = { _caption, FormParts.Frame(_entry), _hint } };
    }

    private void SetCaption(string? text)
    {
        _caption.Text = text;
        _caption.IsVisible = !string.IsNullOrEmpty(text);
    }

    /// <summary>
    /// Works the same way as SetCaption: null or empty text hides the hint, so it takes no room
    /// under the field.
    /// </summary>
    private void SetHint(string? text)
    {
        _hint.Text = text;
        _hint.IsVisible = !string.IsNullOrEmpty(text);
    }
}
