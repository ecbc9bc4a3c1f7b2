/*
 * A captioned, multi-line text box for forms. The caption label, the border frame and the styling
 * come from FormParts. The control's Text property is linked two-way to the inner Editor, so
 * typing updates Text and setting Text fills the editor. The other properties are copied onto the
 * editor or the caption in their change callbacks.
 */
namespace Softphone.Mobile.Core.Controls;

/// <summary>
/// Labelled multi-line text entry of a form. <see cref="Text"/> binds two-way by default; the
/// editor grows with its text from <see cref="MinHeight"/>.
/// </summary>
public class FormEditor : ContentView
{
    /// <summary>
    /// Goes through SetCaption so that the caption's visibility follows its text.
    /// </summary>
    public static readonly BindableProperty LabelProperty =
        BindableProperty.Create(nameof(Label), typeof(string), typeof(FormEditor),
            propertyChanged: static (b, _, v) => ((FormEditor)b).SetCaption((string?)v));

    /// <summary>
    /// Has no callback. The two-way binding set in the constructor keeps this property and the
    /// editor's text equal.
    /// </summary>
    public static readonly BindableProperty TextProperty =
        BindableProperty.Create(nameof(Text), typeof(string), typeof(FormEditor), defaultBindingMode: BindingMode.TwoWay);

    public static readonly BindableProperty PlaceholderProperty =
        BindableProperty.Create(nameof(Placeholder), typeof(string), typeof(FormEditor),
            propertyChanged: static (b, _, v) => ((FormEditor)b)._editor.Placeholder = (string?)v);

    /// <summary>
    /// The value is copied to the editor only when it changes from the int.MaxValue default.
    /// </summary>
    public static readonly BindableProperty MaxLengthProperty =
        BindableProperty.Create(nameof(MaxLength), typeof(int), typeof(FormEditor), int.MaxValue,
            propertyChanged: static (b, _, v) => ((FormEditor)b)._editor.MaxLength = (int)v);

    /// <summary>
    /// The callback does not run for the default 80, so the editor's initializer sets the same 80
    /// to match it.
    /// </summary>
    public static readonly BindableProperty MinHeightProperty =
        BindableProperty.Create(nameof(MinHeight), typeof(double), typeof(FormEditor), 80d,
            propertyChanged: static (b, _, v) => ((FormEditor)b)._editor.MinimumHeightRequest = (double)v);

    public string? Label { get => (string?)GetValue(LabelProperty); set => SetValue(LabelProperty, value); }
    public string? Text { get => (string?)GetValue(TextProperty); set => SetValue(TextProperty, value); }
    public string? Placeholder { get => (string?)GetValue(PlaceholderProperty); set => SetValue(PlaceholderProperty, value); }
    public int MaxLength { get => (int)GetValue(MaxLengthProperty); set => SetValue(MaxLengthProperty, value); }
    public double MinHeight { get => (double)GetValue(MinHeightProperty); set => SetValue(MinHeightProperty, value); }

    /// <summary>
    /// The type name is written out in full because, inside this class, the bare name Label refers
    /// to the Label property.
    /// </summary>
    private readonly Microsoft.Maui.Controls.Label _caption = FormParts.Caption();
    private readonly Editor _editor = new() { AutoSize = EditorAutoSizeOption.TextChanges, MinimumHeightRequest = 80 };

    public FormEditor()
    {
        // With source set to this, the editor binds to this control's own Text and not to the
        // inherited BindingContext. Edits then flow through Text to whatever binds it from
        // outside.
        _editor.SetBinding(Editor.TextProperty, new Binding(nameof(Text), BindingMode.TwoWay, source: this));
        Content = new VerticalStackLayout { Spacing = 6, Children = { _caption, FormParts.Frame(_editor) } };
    }

    /// <summary>
    /// The caption stays hidden for null or empty text, so a field with no label shows only the
    /// framed editor.
    /// </summary>
    private void SetCaption(string? text)
    {
        _caption.Text = text;
        _caption.IsVisible = !string.IsNullOrEmpty(text);
    }
}
