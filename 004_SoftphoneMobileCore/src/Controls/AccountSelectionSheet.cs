/*
 * A bottom sheet that picks one account from a bound collection, or null for "all accounts", and
 * writes the result to SelectedAccount. The Accounts collection fills a stacked list through
 * BindableLayout, and each generated row, like the optional "all accounts" row, runs the same
 * SelectAccountCommand. That command stores the account and then sets IsOpen to false. The IsOpen
 * change callback is the one place where visibility and input transparency follow the open state.
 * The close button and the backdrop tap also set IsOpen to false, and they leave SelectedAccount
 * unchanged.
 */
using System.Collections;
using System.Windows.Input;
using Microsoft.Maui.Controls.Shapes;

namespace Softphone.Mobile.Core.Controls;

/// <summary>
/// Bottom sheet for choosing the account a list is filtered by. Lists <see cref="Accounts"/>
/// (rows show each account's AccountName and Username) and, when
/// <see cref="ShowAllAccountsOption"/> is set, an "all accounts" row first, which selects null.
/// Choosing a row writes <see cref="SelectedAccount"/> and closes the sheet; both it and
/// <see cref="IsOpen"/> bind two-way by default. Tapping the dimmed area closes it too.
/// </summary>
public class AccountSelectionSheet : ContentView
{
    /// <summary>
    /// Showing the sheet also turns input back on. While it is closed the full-size overlay is both
    /// hidden and input-transparent, so taps reach the page underneath.
    /// </summary>
    public static readonly BindableProperty IsOpenProperty =
        BindableProperty.Create(nameof(IsOpen), typeof(bool), typeof(AccountSelectionSheet), false, BindingMode.TwoWay,
            propertyChanged: static (b, _, v) =>
            {
                var sheet = (AccountSelectionSheet)b;
                sheet.IsVisible = (bool)v;
                sheet.InputTransparent = !(bool)v;
            });

    /// <summary>
    /// Pushes the new title into the header label, because the label has no binding of its own.
    /// </summary>
    public static readonly BindableProperty TitleProperty =
        BindableProperty.Create(nameof(Title), typeof(string), typeof(AccountSelectionSheet),
            propertyChanged: static (b, _, v) => ((AccountSelectionSheet)b)._title.Text = (string?)v);

    /// <summary>
    /// Handing the collection to BindableLayout rebuilds the rows from the item template in the
    /// constructor, one row per item. A null value leaves the list with no rows.
    /// </summary>
    public static readonly BindableProperty AccountsProperty =
        BindableProperty.Create(nameof(Accounts), typeof(IEnumerable), typeof(AccountSelectionSheet),
            propertyChanged: static (b, _, v) => BindableLayout.SetItemsSource(((AccountSelectionSheet)b)._list, (IEnumerable?)v));

    /// <summary>
    /// Has no change callback. The sheet only writes this value, through SelectAccountCommand, and
    /// the two-way default carries it back to the binding source.
    /// </summary>
    public static readonly BindableProperty SelectedAccountProperty =
        BindableProperty.Create(nameof(SelectedAccount), typeof(object), typeof(AccountSelectionSheet), defaultBindingMode: BindingMode.TwoWay);

    /// <summary>
    /// Only toggles the visibility of the pre-built "all accounts" row. That row stays in the panel
    /// whether or not it is shown.
    /// </summary>
    public static readonly BindableProperty ShowAllAccountsOptionProperty =
        BindableProperty.Create(nameof(ShowAllAccountsOption), typeof(bool), typeof(AccountSelectionSheet), false,
            propertyChanged: static (b, _, v) => ((AccountSelectionSheet)b)._allRow.IsVisible = (bool)v);

    public static readonly BindableProperty AllAccountsOptionTitleProperty =
        BindableProperty.Create(nameof(AllAccountsOptionTitle), typeof(string), typeof(AccountSelectionSheet),
            propertyChanged: static (b, _, v) => ((AccountSelectionSheet)b)._allRow.Title = (string?)v);

    public bool IsOpen { get => (bool)GetValue(IsOpenProperty); set => SetValue(IsOpenProperty, value); }
    public string? Title { get => (string?)GetValue(TitleProperty); set => SetValue(TitleProperty, value); }
    public IEnumerable? Accounts { get => (IEnumerable?)GetValue(AccountsProperty); set => SetValue(AccountsProperty, value); }
    public object? SelectedAccount { get => GetValue(SelectedAccountProperty); set => SetValue(SelectedAccountProperty, value); }
    public bool ShowAllAccountsOption { get => (bool)GetValue(ShowAllAccountsOptionProperty); set => SetValue(ShowAllAccountsOptionProperty, value); }
    public string? AllAccountsOptionTitle { get => (string?)GetValue(AllAccountsOptionTitleProperty); set => SetValue(AllAccountsOptionTitleProperty, value); }

    /// <summary>
    /// Run by each row with its account (null for the "all accounts" row).
    /// </summary>
    public ICommand SelectAccountCommand { get; }

    /// <summary>
    /// The sheet builds these three views once and keeps them. The property callbacks above write
    /// into them directly.
    /// </summary>
    private readonly Label _title = new() { FontFamily = "OpenSansSemibold", FontSize = 17, VerticalOptions = LayoutOptions.Center };
    private readonly ListItemRow _allRow = new() { IsVisible = false };
    private readonly VerticalStackLayout _list = new();

    public AccountSelectionSheet()
    {
        // Stores the account before closing. A tap on a row therefore sets the selection and hides
        // the sheet as one action.
        SelectAccountCommand = new Command<object?>(account =>
        {
            SelectedAccount = account;
            IsOpen = false;
        });

        _title.SetDynamicResource(Label.TextColorProperty, "TextPrimary");
        // The "all accounts" row never gets a TapCommandParameter, so its tap passes null. Null is
        // the value that stands for "all accounts".
        _allRow.TapCommand = SelectAccountCommand;

        // BindableLayout sets each row's BindingContext to its item, so the paths are read from
        // the account object. For example, an item whose AccountName is "Work" gives a row titled
        // "Work", and tapping it passes that same item, through SelfPath, as the new
        // SelectedAccount.
        BindableLayout.SetItemTemplate(_list, new DataTemplate(() =>
        {
            var row = new ListItemRow { TapCommand = SelectAccountCommand };
            row.SetBinding(ListItemRow.TitleProperty, "AccountName");
            row.SetBinding(ListItemRow.SubtitleProperty, "Username");
            row.SetBinding(ListItemRow.TapCommandParameterProperty, Binding.SelfPath);
            return row;
        }));

        // Closes without a selection, so SelectedAccount keeps its previous value.
        var close = new Button { Text = "✕", BackgroundColor = Colors.Transparent, WidthRequest = 40, HeightRequest = 40, Padding = 0 };
        close.SetDynamicResource(Button.TextColorProperty, "TextSecondary");
        close.Clicked += (_, _) => IsOpen = false;

        // The star column takes the remaining width for the title, and the auto column fits the
        // close button at the right.
        var header = new Grid
        {
            Padding = new Thickness(20, 12, 12, 8),
            ColumnDefinitions = { new ColumnDefinition(GridLength.Star), new ColumnDefinition(GridLength.Auto) }
        };
        header.Add(_title, 0, 0);
        header.Add(close, 1, 0);

        // End alignment pins the panel to the bottom of the overlay. The corner radius rounds only
        // the top-left and top-right corners. The ScrollView caps the list at 400 units, so a long
        // account list scrolls instead of pushing the header off screen.
        var panel = new Border
        {
            StrokeThickness = 0,
            VerticalOptions = LayoutOptions.End,
            StrokeShape = new RoundRectangle { CornerRadius = new CornerRadius(16, 16, 0, 0) },
            Padding = new Thickness(0, 0, 0, 16),
            Content = new VerticalStackLayout
            {
                Children = { header, _allRow, new ScrollView { Content = _list, MaximumHeightRequest = 400 } }
            }
        };
        panel.SetDynamicResource(BackgroundColorProperty, "SurfaceElevated");
        // An empty recognizer stops taps inside the panel from reaching the backdrop.
        panel.GestureRecognizers.Add(new TapGestureRecognizer());

        // The backdrop fills the whole overlay behind the panel, and tapping any part of it closes
        // the sheet.
        var backdrop = new BoxView();
        backdrop.SetDynamicResource(BoxView.ColorProperty, "SurfaceOverlay");
        var backdropTap = new TapGestureRecognizer();
        backdropTap.Tapped += (_, _) => IsOpen = false;
        backdrop.GestureRecognizers.Add(backdropTap);

        // Both children share the grid's single cell. The backdrop is added first, so the panel
        // draws on top of it.
        Content = new Grid { Children = { backdrop, panel } };

        // Closed at start; IsOpen starts false, so its change callback does not run for it.
        IsVisible = false;
        InputTransparent = true;
    }
}
