/*
 * A captioned drop-down for forms. The caption and the frame come from FormParts. The items list,
 * the title and the display binding are passed straight to the inner Picker, and SelectedItem is
 * kept in sync with the picker's selection by a two-way binding whose source is this control.
 */
using System.Collections;

namespace Softphone.Mobile.Core.Controls;

/// <summary>
/// Labelled drop-down of a form. <see cref="SelectedItem"/> binds two-way by default;
/// <see cref="ItemDisplayBinding"/> names what each item shows.
/// </summary>
public class FormPicker : ContentView
{
    public static readonly BindableProperty LabelProperty =
        BindableProperty.Create(nameof(Label), typeof(string), typeof(FormPicker),
            propertyChanged: static (b, _, v) => ((FormPicker)b).SetCaption((string?)v));

    /// <summary>
    /// Copies the list to the picker. The picker then lists the items in the order the list holds
    /// them.
    /// </summary>
    public static readonly BindableProperty ItemsSourceProperty =
        BindableProperty.Create(nameof(ItemsSource), typeof(IList), typeof(FormPicker),
            propertyChanged: static (b, _, v) => ((FormPicker)b)._picker.ItemsSource = (IList?)v);

    /// <summary>
    /// Has no callback. The constructor's binding links it both ways to the picker's own
    /// SelectedItem.
    /// </summary>
    public static readonly BindableProperty SelectedItemProperty =
        BindableProperty.Create(nameof(SelectedItem), typeof(object), typeof(FormPicker), defaultBindingMode: BindingMode.TwoWay);

    public static readonly BindableProperty PickerTitleProperty =
        BindableProperty.Create(nameof(PickerTitle), typeof(string), typeof(FormPicker),
            propertyChanged: static (b, _, v) => ((FormPicker)b)._picker.Title = (string?)v);

    public string? Label { get => (string?)GetValue(LabelProperty); set => SetValue(LabelProperty, value); }
    public IList? ItemsSource { get => (IList?)GetValue(ItemsSourceProperty); set => SetValue(ItemsSourceProperty, value); }
    public object? SelectedItem { get => GetValue(SelectedItemProperty); set => SetValue(SelectedItemProperty, value); }
    public string? PickerTitle { get => (string?)GetValue(PickerTitleProperty); set => SetValue(PickerTitleProperty, value); }

    /// <summary>
    /// A plain property that reads and writes the picker's own binding, so it is not a bindable
    /// property of this control. It is set as a value, not bound.
    /// </summary>
    public BindingBase? ItemDisplayBinding
    {
        get => _picker.ItemDisplayBinding;
        set => _picker.ItemDisplayBinding = value;
    }

    private readonly Microsoft.Maui.Controls.Label _caption = FormParts.Caption();
    private readonly Picker _picker = new();

    public FormPicker()
    {
        // With source set to this, choosing an item in the picker updates SelectedItem, and
        // setting SelectedItem changes the picker's choice.
        _picker.SetBinding(Picker.SelectedItemProperty, new Binding(nameof(SelectedItem), BindingMode.TwoWay, source: this));
        Content = new VerticalStackLayout { Spacing = 6, Children = { _caption, FormParts.Frame(_picker) } };
    }

    /// <summary>
    /// Closes the list if it is open, e.g. before the section holding the picker is hidden.
    /// </summary>
    public void DismissDropdown() => _picker.Unfocus();

    /// <summary>
    /// Null or empty text hides the caption.
    /// </summary>
    private void SetCaption(string? text)
    {
        _caption.Text = text;
        _caption.IsVisible = !string.IsNullOrEmpty(text);
    }
}
