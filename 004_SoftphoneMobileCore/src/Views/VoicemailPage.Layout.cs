/*
 * Builds the voicemail page in code: a header with an account picker and unread count, a player
 * shown while a message plays, a pull-to-refresh list headed by MWI cards, and an account sheet
 * laid over all four rows.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;
using Microsoft.Maui.Graphics;
using Softphone.Mobile.Core.Controls;
using Softphone.Mobile.Core.Extensions;
using Softphone.Mobile.Core.ViewModels.Voicemail;

namespace Softphone.Mobile.Core.Views;

/// <summary>
/// Page for viewing voicemail messages.
/// </summary>
[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class VoicemailPage : ContentPage
{
    private void InitializeComponent()
    {
        SetBinding(TitleProperty, Translate("Voicemail_Title"));
        Shell.SetNavBarIsVisible(this, false);

        var rootGrid = new Grid
        {
            RowSpacing = 0,
            RowDefinitions =
            {
                new RowDefinition(GridLength.Auto),
                new RowDefinition(GridLength.Auto),
                new RowDefinition(GridLength.Star),
                new RowDefinition(GridLength.Auto)
            }
        };

        // Header: account switcher and unread count
        var headerGrid = new Grid
        {
            ColumnDefinitions =
            {
                new ColumnDefinition(GridLength.Star),
                new ColumnDefinition(GridLength.Auto)
            },
            HeightRequest = 48,
            Padding = new Thickness(16, 8, 16, 4)
        };
        Grid.SetRow(headerGrid, 0);
        headerGrid.SetBinding(VisualElement.IsVisibleProperty,
            new Binding("Accounts.Count", converter: GetResource<IValueConverter>("CountToBoolConverter")));

        var accountSelector = new Grid
        {
            ColumnDefinitions =
            {
                new ColumnDefinition(GridLength.Auto),
                new ColumnDefinition(GridLength.Star),
                new ColumnDefinition(GridLength.Auto)
            }
        };
        Grid.SetColumn(accountSelector, 0);
        accountSelector.SetBinding(VisualElement.IsVisibleProperty,
            new Binding("Accounts.Count", converter: GetResource<IValueConverter>("CountToBoolConverter"), converterParameter: ">1"));

        var accountTap = new TapGestureRecognizer();
        accountTap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("ShowAccountSelectorCommand"));
        accountSelector.GestureRecognizers.Add(accountTap);

        var accountCaption = new Label
        {
            Style = GetResource<Style>("BodyMedium"),
            VerticalOptions = LayoutOptions.Center,
            Margin = new Thickness(0, 0, 12, 0)
        };
        Grid.SetColumn(accountCaption, 0);
        accountCaption.SetBinding(Label.TextProperty, Translate("Dial_Account"));
        SetThemedDynamicResource(accountCaption, Label.TextColorProperty, "TextSecondary", "TextSecondaryDark");
        accountSelector.Children.Add(accountCaption);

        var selectedAccountLabel = new Label
        {
            HorizontalTextAlignment = TextAlignment.End,
            VerticalOptions = LayoutOptions.Center
        };
        Grid.SetColumn(selectedAccountLabel, 1);
        selectedAccountLabel.SetBinding(Label.TextProperty, new Binding("SelectedAccountDisplayName"));
        SetThemedDynamicResource(selectedAccountLabel, Label.TextColorProperty, "AccentPrimary", "AccentPrimaryDark");
        accountSelector.Children.Add(selectedAccountLabel);

        var chevron = new Image
        {
            WidthRequest = 12,
            HeightRequest = 12,
            VerticalOptions = LayoutOptions.Center,
            Margin = new Thickness(6, 0, 0, 0),
            Opacity = 0.5
        };
        Grid.SetColumn(chevron, 2);
        chevron.SetAppTheme<ImageSource>(Image.SourceProperty, "icon_chevron_down", "icon_chevron_down_white");
        accountSelector.Children.Add(chevron);

        headerGrid.Children.Add(accountSelector);

        var unreadLabel = new Label
        {
            Style = GetResource<Style>("Caption"),
            VerticalOptions = LayoutOptions.Center,
            Margin = new Thickness(8, 0, 0, 0)
        };
        Grid.SetColumn(unreadLabel, 1);
        unreadLabel.SetBinding(Label.TextProperty, new Binding("UnreadCount", stringFormat: "· {0} unread"));
        headerGrid.Children.Add(unreadLabel);

        rootGrid.Children.Add(headerGrid);

        // Player for the message being played
        var player = new AudioPlayerView
        {
            Margin = new Thickness(16, 4, 16, 8)
        };
        Grid.SetRow(player, 1);
        player.SetBinding(AudioPlayerView.PlayerProperty, new Binding("Player"));
        player.SetValue(AudioPlayerView.TitleProperty, "Now playing");
        player.SetBinding(AudioPlayerView.SubtitleProperty, new Binding("CurrentlyPlaying.CallerName"));
        player.SetValue(AudioPlayerView.ShowSpeedControlProperty, true);
        player.SetValue(AudioPlayerView.ShowSpeakerControlProperty, true);
        player.SetValue(AudioPlayerView.ShowDownloadControlProperty, true);
        player.SetBinding(AudioPlayerView.DownloadCommandProperty, new Binding("DownloadCommand"));
        player.SetBinding(VisualElement.IsVisibleProperty,
            new Binding("CurrentlyPlaying", converter: GetResource<IValueConverter>("IsNotNullConverter")));
        rootGrid.Children.Add(player);

        // Message list
        var refreshView = new RefreshView
        {
            RefreshColor = GetResource<Color>("AccentPrimary")
        };
        Grid.SetRow(refreshView, 2);
        refreshView.SetBinding(RefreshView.IsRefreshingProperty, new Binding("IsRefreshing"));
        refreshView.SetBinding(RefreshView.CommandProperty, new Binding("RefreshCommand"));

        var mwiCards = new VerticalStackLayout
        {
            Spacing = 8,
            Margin = new Thickness(16, 0, 16, 8)
        };
        mwiCards.SetBinding(BindableLayout.ItemsSourceProperty, new Binding("OffNetMwiCards"));
        BindableLayout.SetItemTemplate(mwiCards, CreateMwiCardTemplate());

        var emptyState = new EmptyStateView();
        emptyState.SetValue(EmptyStateView.IconSourceProperty, "icon_voicemail");
        emptyState.SetBinding(EmptyStateView.TitleProperty, new Binding("EmptyStateMessage"));
        emptyState.SetBinding(EmptyStateView.DescriptionProperty, Translate("Voicemail_EmptyDescription"));
        emptyState.SetBinding(VisualElement.IsVisibleProperty,
            new Binding("HasOffNetMwi", converter: GetResource<IValueConverter>("InvertedBoolConverter")));

        var voicemailList = new CollectionView
        {
            BackgroundColor = Colors.Transparent,
            SelectionMode = SelectionMode.None,
            ItemSizingStrategy = ItemSizingStrategy.MeasureAllItems,
            Header = mwiCards,
            ItemTemplate = new DataTemplate(CreateVoicemailItemView),
            EmptyView = emptyState
        };
        voicemailList.SetBinding(ItemsView.ItemsSourceProperty, new Binding("VoicemailItems"));

        refreshView.Content = voicemailList;
        rootGrid.Children.Add(refreshView);

        // Account filter sheet
        var accountSheet = new AccountSelectionSheet();
        Grid.SetRow(accountSheet, 0);
        Grid.SetRowSpan(accountSheet, 4);
        accountSheet.SetBinding(AccountSelectionSheet.IsOpenProperty, new Binding("IsAccountSelectorVisible"));
        accountSheet.SetBinding(AccountSelectionSheet.TitleProperty, Translate("Voicemail_FilterByAccount"));
        accountSheet.SetBinding(AccountSelectionSheet.AccountsProperty, new Binding("Accounts"));
        accountSheet.SetBinding(AccountSelectionSheet.SelectedAccountProperty, new Binding("SelectedAccount"));
        accountSheet.SetValue(AccountSelectionSheet.ShowAllAccountsOptionProperty, true);
        accountSheet.SetBinding(AccountSelectionSheet.AllAccountsOptionTitleProperty, Translate("Dial_AllAccounts"));
        rootGrid.Children.Add(accountSheet);

        Content = rootGrid;
    }

    private static BindingBase Translate(string key) =>
        ((IMarkupExtension<BindingBase>)new TranslateExtension { Key = key }).ProvideValue(null!);

    /// <summary>
    /// Yields null when there is no current application, the key is absent, or the stored value is
    /// not a T.
    /// </summary>
    private static T? GetResource<T>(string key) where T : class =>
        Application.Current?.Resources.TryGetValue(key, out var value) == true ? value as T : null;

    private static void SetThemedDynamicResource(Element target, BindableProperty property, string lightKey, string darkKey)
    {
        void Apply() =>
            target.SetDynamicResource(property, Application.Current?.RequestedTheme == AppTheme.Dark ? darkKey : lightKey);

        // Applies the key now, then again on each theme change, so the color follows light or dark
        // mode.
        Apply();
        if (Application.Current is not null)
        {
            Application.Current.RequestedThemeChanged += (_, _) => Apply();
        }
    }
}
