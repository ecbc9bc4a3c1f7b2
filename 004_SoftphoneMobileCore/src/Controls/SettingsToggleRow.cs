/*
 * Lays out a label and a switch in a two-column grid; Label pushes its text into the inner label,
 * while IsToggled and the switch stay in step through a two-way binding sourced on the row.
 */
namespace Softphone.Mobile.Core.Controls;

/// <summary>
/// Settings row with a label and a switch. <see cref="IsToggled"/> binds two-way by default.
/// </summary>
public class SettingsToggleRow : ContentView
{
    public static readonly BindableProperty LabelProperty =
        BindableProperty.Create(nameof(Label), typeof(string), typeof(SettingsToggleRow),
            propertyChanged: static (b, _, v) => ((SettingsToggleRow)b)._label.Text = (string?)v);

    public static readonly BindableProperty IsToggledProperty =
        BindableProperty.Create(nameof(IsToggled), typeof(bool), typeof(SettingsToggleRow), false, BindingMode.TwoWay);

    public string? Label { get => (string?)GetValue(LabelProperty); set => SetValue(LabelProperty, value); }
    public bool IsToggled { get => (bool)GetValue(IsToggledProperty); set => SetValue(IsToggledProperty, value); }

    private readonly Microsoft.Maui.Controls.Label _label = new() { FontSize = 15, VerticalOptions = LayoutOptions.Center };
    private readonly Switch _switch = new() { VerticalOptions = LayoutOptions.Center };

    public SettingsToggleRow()
    {
        // Inside this class the name Label means the row's string property, so the control type is
        // written out in full.
        _label.SetDynamicResource(Microsoft.Maui.Controls.Label.TextColorProperty, "TextPrimary");
        // With the row as source, flipping the switch writes IsToggled, and a new IsToggled value
        // moves the switch.
        _switch.SetBinding(Switch.IsToggledProperty, new Binding(nameof(IsToggled), BindingMode.TwoWay, source: this));
        // The star column gives the label all width left after the auto column sized to the
        // switch, which pushes the switch to the right edge.
        var grid = new Grid
        {
            ColumnSpacing = 12,
            ColumnDefinitions = { new ColumnDefinition(GridLength.Star), new ColumnDefinition(GridLength.Auto) }
        };
        grid.Add(_label, 0, 0);
        grid.Add(_switch, 1, 0);
        Content = grid;
    }
}
