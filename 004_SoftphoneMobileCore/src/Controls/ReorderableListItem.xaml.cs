/*
 * Builds one row of a reorderable list as a MAUI ContentView whose state lives in bindable
 * properties that a parent list sets or binds per item. Several read-only properties are derived
 * from that state for the row's own XAML to bind against. Because the derived properties have no
 * BindableProperty of their own, the change callbacks on Description, IsToggled, IsAtTop and
 * IsAtBottom raise OnPropertyChanged for each dependent name. The move commands and their
 * parameter are only stored here for binding.
 */
using System.ComponentModel;
using Microsoft.Maui.Controls.Xaml;

namespace Softphone.Mobile.Core.Controls;

/// <summary>
/// Reusable list item row for reorderable lists.
/// Layout: [Toggle] | [Title + optional Description] | [UpButton] [DownButton]
/// </summary>
[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class ReorderableListItem : ContentView
{
    // ------------------------------------------------------------------ BindableProperties

    public static readonly BindableProperty TitleProperty =
        BindableProperty.Create(nameof(Title), typeof(string), typeof(ReorderableListItem));

    /// <summary>
    /// Each change re-announces IsDescriptionVisible, so a binding on it re-reads the value after
    /// Description is set or cleared.
    /// </summary>
    public static readonly BindableProperty DescriptionProperty =
        BindableProperty.Create(nameof(Description), typeof(string), typeof(ReorderableListItem),
            propertyChanged: (b, _, _) =>
            {
                var item = (ReorderableListItem)b;
                item.OnPropertyChanged(nameof(IsDescriptionVisible));
            });

    /// <summary>
    /// Defaults to true and binds two-way, so a change made through the row's toggle is written
    /// back to the bound source as well as taken in from it.
    /// </summary>
    public static readonly BindableProperty IsToggledProperty =
        BindableProperty.Create(nameof(IsToggled), typeof(bool), typeof(ReorderableListItem),
            defaultValue: true,
            defaultBindingMode: BindingMode.TwoWay,
            propertyChanged: (b, _, _) =>
            {
                var item = (ReorderableListItem)b;
                // TextOpacity is computed from IsToggled, so it has to be re-announced here or the
                // text keeps its old dimming.
                item.OnPropertyChanged(nameof(TextOpacity));
            });

    /// <summary>
    /// Separate from IsToggled, so the row can show a toggle's state while keeping the toggle
    /// unusable.
    /// </summary>
    public static readonly BindableProperty IsToggleEnabledProperty =
        BindableProperty.Create(nameof(IsToggleEnabled), typeof(bool), typeof(ReorderableListItem),
            defaultValue: true);

    public static readonly BindableProperty ShowToggleProperty =
        BindableProperty.Create(nameof(ShowToggle), typeof(bool), typeof(ReorderableListItem),
            defaultValue: true);

    /// <summary>
    /// A parent list would set this on its first item. Both CanMoveUp and UpButtonOpacity read it,
    /// so each change must raise both, or one of them goes stale.
    /// </summary>
    public static readonly BindableProperty IsAtTopProperty =
        BindableProperty.Create(nameof(IsAtTop), typeof(bool), typeof(ReorderableListItem),
            defaultValue: false,
            propertyChanged: (b, _, _) =>
            {
                var item = (ReorderableListItem)b;
                item.OnPropertyChanged(nameof(CanMoveUp));
                item.OnPropertyChanged(nameof(UpButtonOpacity));
            });

    /// <summary>
    /// Mirrors IsAtTop for the last item, raising CanMoveDown and DownButtonOpacity.
    /// </summary>
    public static readonly BindableProperty IsAtBottomProperty =
        BindableProperty.Create(nameof(IsAtBottom), typeof(bool), typeof(ReorderableListItem),
            defaultValue: false,
            propertyChanged: (b, _, _) =>
            {
                var item = (ReorderableListItem)b;
                item.OnPropertyChanged(nameof(CanMoveDown));
                item.OnPropertyChanged(nameof(DownButtonOpacity));
            });

    public static readonly BindableProperty MoveUpCommandProperty =
        BindableProperty.Create(nameof(MoveUpCommand), typeof(System.Windows.Input.ICommand),
            typeof(ReorderableListItem));

    public static readonly BindableProperty MoveDownCommandProperty =
        BindableProperty.Create(nameof(MoveDownCommand), typeof(System.Windows.Input.ICommand),
            typeof(ReorderableListItem));

    /// <summary>
    /// Typed as object with no default, so it is null until a caller supplies one.
    /// </summary>
    public static readonly BindableProperty CommandParameterProperty =
        BindableProperty.Create(nameof(CommandParameter), typeof(object),
            typeof(ReorderableListItem));

    // ------------------------------------------------------------------ Public properties

    public string Title            { get => (string)GetValue(TitleProperty);            set => SetValue(TitleProperty, value); }
    public string Description      { get => (string)GetValue(DescriptionProperty);      set => SetValue(DescriptionProperty, value); }
    public bool   IsToggled        { get => (bool)GetValue(IsToggledProperty);          set => SetValue(IsToggledProperty, value); }
    public bool   IsToggleEnabled  { get => (bool)GetValue(IsToggleEnabledProperty);    set => SetValue(IsToggleEnabledProperty, value); }
    public bool   ShowToggle       { get => (bool)GetValue(ShowToggleProperty);         set => SetValue(ShowToggleProperty, value); }
    public bool   IsAtTop          { get => (bool)GetValue(IsAtTopProperty);            set => SetValue(IsAtTopProperty, value); }
    public bool   IsAtBottom       { get => (bool)GetValue(IsAtBottomProperty);         set => SetValue(IsAtBottomProperty, value); }

    public System.Windows.Input.ICommand? MoveUpCommand
    {
        get => (System.Windows.Input.ICommand?)GetValue(MoveUpCommandProperty);
        set => SetValue(MoveUpCommandProperty, value);
    }

    public System.Windows.Input.ICommand? MoveDownCommand
    {
        get => (System.Windows.Input.ICommand?)GetValue(MoveDownCommandProperty);
        set => SetValue(MoveDownCommandProperty, value);
    }

    public object? CommandParameter
    {
        get => GetValue(CommandParameterProperty);
        set => SetValue(CommandParameterProperty, value);
    }

    // ------------------------------------------------------------------ Derived properties for binding

    public bool IsDescriptionVisible => !string.IsNullOrWhiteSpace(Description);
    /// <summary>
    /// CanMoveUp and CanMoveDown are plain negations. An item that is neither first nor last can
    /// move both ways. In a one-item list, setting both flags blocks both moves.
    /// </summary>
    public bool CanMoveUp   => !IsAtTop;
    public bool CanMoveDown => !IsAtBottom;

    /// <summary>
    /// Example: the first item has IsAtTop true, so its up button gets 0.25 and every other item's
    /// up button gets 0.7. The down button follows IsAtBottom the same way.
    /// </summary>
    public double UpButtonOpacity   => IsAtTop    ? 0.25 : 0.7;
    public double DownButtonOpacity => IsAtBottom  ? 0.25 : 0.7;
    /// <summary>
    /// A switched-off row shows its text at half opacity (0.5), and a switched-on row shows it at
    /// full opacity (1.0).
    /// </summary>
    public double TextOpacity       => IsToggled   ? 1.0  : 0.5;

    // ------------------------------------------------------------------ Constructor

    public ReorderableListItem()
    {
        // Builds the compiled XAML layout, and its bindings then read the properties above.
        InitializeComponent();
    }
}
