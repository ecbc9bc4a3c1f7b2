/*
 * A reusable list row built on a three-column, two-row grid. The leading and trailing content
 * views sit on either side of a stack of three text hosts, and a footer lies under the text and
 * trailing columns. UpdateText decides what each host shows: the caller's view if one is given,
 * otherwise the matching label filled from Title, Subtitle or Detail. It also hides any host that
 * would be empty, and it runs on every change to those six properties. The tap recognizer belongs
 * to the whole grid, so a tap anywhere on the row runs TapCommand with TapCommandParameter.
 */
using System.Windows.Input;

namespace Softphone.Mobile.Core.Controls;

/// <summary>
/// One row of a list: optional leading content (icon, avatar, play button), a text column and
/// optional trailing content, with an optional footer under the text. The text column shows
/// <see cref="Title"/>, <see cref="Subtitle"/> and <see cref="Detail"/>; a caller that needs its
/// own views passes <see cref="PrimaryText"/>, <see cref="SecondaryText"/> or
/// <see cref="MetaText"/>, which take the place of the matching label. Tapping the row runs
/// <see cref="TapCommand"/> with <see cref="TapCommandParameter"/>.
/// </summary>
public class ListItemRow : ContentView
{
    /// <summary>
    /// Title, Subtitle and Detail all go through UpdateText rather than setting the label directly,
    /// because a host's visibility depends on both the text and any replacement view.
    /// </summary>
    public static readonly BindableProperty TitleProperty =
        BindableProperty.Create(nameof(Title), typeof(string), typeof(ListItemRow),
            propertyChanged: static (b, _, _) => ((ListItemRow)b).UpdateText());

    public static readonly BindableProperty SubtitleProperty =
        BindableProperty.Create(nameof(Subtitle), typeof(string), typeof(ListItemRow),
            propertyChanged: static (b, _, _) => ((ListItemRow)b).UpdateText());

    public static readonly BindableProperty DetailProperty =
        BindableProperty.Create(nameof(Detail), typeof(string), typeof(ListItemRow),
            propertyChanged: static (b, _, _) => ((ListItemRow)b).UpdateText());

    /// <summary>
    /// An unread row shows its title in bold.
    /// </summary>
    public static readonly BindableProperty IsUnreadProperty =
        BindableProperty.Create(nameof(IsUnread), typeof(bool), typeof(ListItemRow), false,
            propertyChanged: static (b, _, v) => ((ListItemRow)b)._title.FontAttributes = (bool)v ? FontAttributes.Bold : FontAttributes.None);

    /// <summary>
    /// A selected row is tinted with the muted accent colour.
    /// </summary>
    public static readonly BindableProperty IsSelectedProperty =
        BindableProperty.Create(nameof(IsSelected), typeof(bool), typeof(ListItemRow), false,
            propertyChanged: static (b, _, _) => ((ListItemRow)b).ApplySelection());

    /// <summary>
    /// The margin is applied to the inner grid, so its space is left around the row's tinted
    /// background.
    /// </summary>
    public static readonly BindableProperty RowMarginProperty =
        BindableProperty.Create(nameof(RowMargin), typeof(Thickness), typeof(ListItemRow), new Thickness(0),
            propertyChanged: static (b, _, v) => ((ListItemRow)b)._grid.Margin = (Thickness)v);

    /// <summary>
    /// The command and its parameter are copied onto the single tap recognizer attached to the
    /// grid.
    /// </summary>
    public static readonly BindableProperty TapCommandProperty =
        BindableProperty.Create(nameof(TapCommand), typeof(ICommand), typeof(ListItemRow),
            propertyChanged: static (b, _, v) => ((ListItemRow)b)._tap.Command = (ICommand?)v);

    public static readonly BindableProperty TapCommandParameterProperty =
        BindableProperty.Create(nameof(TapCommandParameter), typeof(object), typeof(ListItemRow),
            propertyChanged: static (b, _, v) => ((ListItemRow)b)._tap.CommandParameter = v);

    /// <summary>
    /// A null value empties the slot. An Auto column with no content then takes no width, although
    /// the 12-unit column spacing still applies.
    /// </summary>
    public static readonly BindableProperty LeadingContentProperty =
        BindableProperty.Create(nameof(LeadingContent), typeof(View), typeof(ListItemRow),
            propertyChanged: static (b, _, v) => ((ListItemRow)b)._leading.Content = (View?)v);

    public static readonly BindableProperty TrailingContentProperty =
        BindableProperty.Create(nameof(TrailingContent), typeof(View), typeof(ListItemRow),
            propertyChanged: static (b, _, v) => ((ListItemRow)b)._trailing.Content = (View?)v);

    /// <summary>
    /// The footer sits in row 1 under the text and trailing columns, not under the leading content.
    /// </summary>
    public static readonly BindableProperty FooterContentProperty =
        BindableProperty.Create(nameof(FooterContent), typeof(View), typeof(ListItemRow),
            propertyChanged: static (b, _, v) => ((ListItemRow)b)._footer.Content = (View?)v);

    /// <summary>
    /// A view set here replaces the title label inside its host, and the host stays visible even
    /// when Title is empty.
    /// </summary>
    public static readonly BindableProperty PrimaryTextProperty =
        BindableProperty.Create(nameof(PrimaryText), typeof(View), typeof(ListItemRow),
            propertyChanged: static (b, _, _) => ((ListItemRow)b).UpdateText());

    public static readonly BindableProperty SecondaryTextProperty =
        BindableProperty.Create(nameof(SecondaryText), typeof(View), typeof(ListItemRow),
            propertyChanged: static (b, _, _) => ((ListItemRow)b).UpdateText());

    public static readonly BindableProperty MetaTextProperty =
        BindableProperty.Create(nameof(MetaText), typeof(View), typeof(ListItemRow),
            propertyChanged: static (b, _, _) => ((ListItemRow)b).UpdateText());

    public string? Title { get => (string?)GetValue(TitleProperty); set => SetValue(TitleProperty, value); }
    public string? Subtitle { get => (string?)GetValue(SubtitleProperty); set => SetValue(SubtitleProperty, value); }
    public string? Detail { get => (string?)GetValue(DetailProperty); set => SetValue(DetailProperty, value); }
    public bool IsUnread { get => (bool)GetValue(IsUnreadProperty); set => SetValue(IsUnreadProperty, value); }
    public bool IsSelected { get => (bool)GetValue(IsSelectedProperty); set => SetValue(IsSelectedProperty, value); }
    public Thickness RowMargin { get => (Thickness)GetValue(RowMarginProperty); set => SetValue(RowMarginProperty, value); }
    public ICommand? TapCommand { get => (ICommand?)GetValue(TapCommandProperty); set => SetValue(TapCommandProperty, value); }
    public object? TapCommandParameter { get => GetValue(TapCommandParameterProperty); set => SetValue(TapCommandParameterProperty, value); }
    public View? LeadingContent { get => (View?)GetValue(LeadingContentProperty); set => SetValue(LeadingContentProperty, value); }
    public View? TrailingContent { get => (View?)GetValue(TrailingContentProperty); set => SetValue(TrailingContentProperty, value); }
    public View? FooterContent { get => (View?)GetValue(FooterContentProperty); set => SetValue(FooterContentProperty, value); }
    public View? PrimaryText { get => (View?)GetValue(PrimaryTextProperty); set => SetValue(PrimaryTextProperty, value); }
    public View? SecondaryText { get => (View?)GetValue(SecondaryTextProperty); set => SetValue(SecondaryTextProperty, value); }
    public View? MetaText { get => (View?)GetValue(MetaTextProperty); set => SetValue(MetaTextProperty, value); }

    private readonly Label _title = new() { FontSize = 16, LineBreakMode = LineBreakMode.TailTruncation };
    private readonly Label _subtitle = new() { FontSize = 14, LineBreakMode = LineBreakMode.TailTruncation };
    private readonly Label _detail = new() { FontSize = 12, LineBreakMode = LineBreakMode.TailTruncation };
    /// <summary>
    /// The hosts are what the text stack actually contains, so a label can be swapped for a
    /// caller's view without rebuilding the stack.
    /// </summary>
    private readonly ContentView _titleHost = new();
    private readonly ContentView _subtitleHost = new();
    private readonly ContentView _detailHost = new();
    private readonly ContentView _leading = new() { VerticalOptions = LayoutOptions.Center };
    private readonly ContentView _trailing = new() { VerticalOptions = LayoutOptions.Center };
    private readonly ContentView _footer = new();
    /// <summary>
    /// One recognizer is kept as a field so that the command callbacks can update it in place.
    /// </summary>
    private readonly TapGestureRecognizer _tap = new();
    private readonly Grid _grid;

    public ListItemRow()
    {
        _title.SetDynamicResource(Label.TextColorProperty, "TextPrimary");
        _subtitle.SetDynamicResource(Label.TextColorProperty, "TextSecondary");
        _detail.SetDynamicResource(Label.TextColorProperty, "TextMuted");

        var text = new VerticalStackLayout
        {
            Spacing = 2,
            VerticalOptions = LayoutOptions.Center,
            Children = { _titleHost, _subtitleHost, _detailHost }
        };

        // Column 0 is the leading content, column 1 takes the remaining width for the text, and
        // column 2 is the trailing content. Row 1 holds the footer.
        _grid = new Grid
        {
            Padding = new Thickness(16, 12),
            ColumnSpacing = 12,
            ColumnDefinitions =
            {
                new ColumnDefinition(GridLength.Auto),
                new ColumnDefinition(GridLength.Star),
                new ColumnDefinition(GridLength.Auto)
            },
            RowDefinitions =
            {
                new RowDefinition(GridLength.Auto),
                new RowDefinition(GridLength.Auto)
            }
        };
        _grid.Add(_leading, 0, 0);
        _grid.Add(text, 1, 0);
        _grid.Add(_trailing, 2, 0);
        _grid.Add(_footer, 1, 1);
        // The span of 2 lets the footer reach from the text column across the trailing column.
        Grid.SetColumnSpan(_footer, 2);
        _grid.GestureRecognizers.Add(_tap);

        Content = _grid;
        // Run once at construction because the default values fire no callbacks. Without this, the
        // hosts would start empty and all of them would be visible.
        UpdateText();
    }

    /// <summary>
    /// A caller's view takes the place of its label; a label with no text is hidden.
    /// </summary>
    private void UpdateText()
    {
        // The replacement view is used when it is not null, and the built-in label is used
        // otherwise. The labels are still given their text, so removing a replacement later shows
        // the up-to-date text.
        _titleHost.Content = PrimaryText ?? _title;
        _subtitleHost.Content = SecondaryText ?? _subtitle;
        _detailHost.Content = MetaText ?? _detail;
        _title.Text = Title;
        _subtitle.Text = Subtitle;
        _detail.Text = Detail;
        // A host is visible if it holds a caller's view or its text is not empty. For example,
        // with Title "Alice", no Subtitle and no SecondaryText, the subtitle host is hidden and
        // the title sits alone.
        _titleHost.IsVisible = PrimaryText is not null || !string.IsNullOrEmpty(Title);
        _subtitleHost.IsVisible = SecondaryText is not null || !string.IsNullOrEmpty(Subtitle);
        _detailHost.IsVisible = MetaText is not null || !string.IsNullOrEmpty(Detail);
    }

    /// <summary>
    /// Selection uses the AccentMuted resource, so the tint follows theme changes. Deselecting sets
    /// the background to a fixed transparent colour.
    /// </summary>
    private void ApplySelection()
    {
        if (IsSelected)
            _grid.SetDynamicResource(BackgroundColorProperty, "AccentMuted");
        else
            _grid.BackgroundColor = Colors.Transparent;
    }
}
