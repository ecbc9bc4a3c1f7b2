/*
 * Builds the CRM integration screen in code and binds it to the view model, where IsConnected
 * switches between provider connect cards and connected details with a disconnect button.
 */
using System.Collections.Generic;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Shapes;
using Softphone.Mobile.Core.Controls;
using Softphone.Mobile.Core.ViewModels;

namespace Softphone.Mobile.Core.Views;

public partial class CrmIntegrationPage : ContentPage
{
    /// <summary>
    /// Builds the page in code, then binds it to the view model the container hands in.
    /// </summary>
    public CrmIntegrationPage(CrmIntegrationViewModel viewModel)
    {
        InitializeComponent();
        BindingContext = viewModel;
    }

    /// <summary>
    /// Resources are looked up on the page first, then the application, and a missing key throws
    /// KeyNotFoundException while the page is being built.
    /// </summary>
    private void InitializeComponent()
    {
        object FindResource(string key)
        {
            if (Resources.TryGetValue(key, out var value))
            {
                return value;
            }
            if (Application.Current?.Resources.TryGetValue(key, out value) == true)
            {
                return value;
            }
            throw new KeyNotFoundException($"StaticResource not found for key {key}");
        }

        Title = "CRM Integration";

        // Header banner
        var headerTitle = new Label { Text = "CRM Integration" };
        headerTitle.SetValue(VisualElement.StyleProperty, FindResource("TitleMedium"));
        headerTitle.FontAttributes = FontAttributes.Bold;
        headerTitle.SetValue(Label.TextColorProperty, FindResource("TextOnAccent"));

        var accountLabel = new Label();
        accountLabel.SetBinding(Label.TextProperty, nameof(CrmIntegrationViewModel.AccountDisplayName), stringFormat: "Account: {0}");
        accountLabel.FontSize = 13d;
        accountLabel.SetValue(Label.TextColorProperty, FindResource("TextOnAccent"));
        accountLabel.Opacity = 0.9;

        var header = new Border();
        header.SetValue(VisualElement.BackgroundColorProperty, FindResource("AccentPrimary"));
        header.StrokeThickness = 0d;
        header.Padding = new Thickness(20d);
        header.SetValue(VisualElement.ShadowProperty, FindResource("ElevationMedium"));
        header.StrokeShape = new RoundRectangle { CornerRadius = new CornerRadius(12d) };
        header.Content = new VerticalStackLayout
        {
            Spacing = 4d,
            Children = { headerTitle, accountLabel }
        };

        // Connection status: not connected
        var notConnectedChip = new StatusChip();
        notConnectedChip.SetValue(StatusChip.TextProperty, "Not Connected");
        notConnectedChip.SetValue(StatusChip.KindProperty, StatusChipKind.Neutral);
        notConnectedChip.SetValue(StatusChip.ShowDotProperty, true);

        var notConnectedHint = new Label { Text = "Connect your CRM to automatically log calls, access contacts, and sync activities." };
        notConnectedHint.SetValue(VisualElement.StyleProperty, FindResource("Caption"));
        notConnectedHint.SetValue(Label.TextColorProperty, FindResource("TextMuted"));
        notConnectedHint.LineBreakMode = LineBreakMode.WordWrap;

        var notConnectedPanel = new VerticalStackLayout
        {
            Spacing = 12d,
            Children = { notConnectedChip, notConnectedHint }
        };
        notConnectedPanel.SetBinding(VisualElement.IsVisibleProperty, nameof(CrmIntegrationViewModel.IsConnected),
            converter: (IValueConverter)FindResource("InvertedBoolConverter"));

        // Connection status: connected
        var connectedChip = new StatusChip();
        connectedChip.SetValue(StatusChip.TextProperty, "Connected");
        connectedChip.SetValue(StatusChip.KindProperty, StatusChipKind.Success);
        connectedChip.SetValue(StatusChip.ShowDotProperty, true);

        Label CreateDetailName(string text)
        {
            var label = new Label { Text = text };
            label.SetValue(VisualElement.StyleProperty, FindResource("Caption"));
            label.SetValue(Label.TextColorProperty, FindResource("TextMuted"));
            label.Margin = new Thickness(0d, 0d, 8d, 0d);
            return label;
        }

        Label CreateDetailValue(string path, string stringFormat = null)
        {
            var label = new Label();
            label.SetBinding(Label.TextProperty, path, stringFormat: stringFormat);
            label.SetValue(VisualElement.StyleProperty, FindResource("Caption"));
            label.FontAttributes = FontAttributes.Bold;
            label.SetAppTheme(Label.TextColorProperty, FindResource("TextPrimary"), FindResource("TextPrimaryDark"));
            return label;
        }

        var details = new Grid
        {
            RowSpacing = 4d,
            ColumnDefinitions =
            {
                new ColumnDefinition(GridLength.Auto),
                new ColumnDefinition(GridLength.Star)
            },
            RowDefinitions =
            {
                new RowDefinition(GridLength.Auto),
                new RowDefinition(GridLength.Auto),
                new RowDefinition(GridLength.Auto)
            }
        };
        details.Add(CreateDetailName("Provider:"), 0, 0);
        details.Add(CreateDetailValue(nameof(CrmIntegrationViewModel.ConnectedProvider)), 1, 0);
        details.Add(CreateDetailName("Account:"), 0, 1);
        details.Add(CreateDetailValue(nameof(CrmIntegrationViewModel.ConnectedEmail)), 1, 1);
        details.Add(CreateDetailName("Connected:"), 0, 2);
        details.Add(CreateDetailValue(nameof(CrmIntegrationViewModel.ConnectedAt), "{0:MMM dd, yyyy}"), 1, 2);

        var disconnectButton = new PillButton();
        disconnectButton.SetValue(PillButton.TextProperty, "Disconnect");
        disconnectButton.SetValue(PillButton.KindProperty, PillButtonKind.Danger);
        disconnectButton.SetBinding(PillButton.CommandProperty, nameof(CrmIntegrationViewModel.DisconnectCommand));
        disconnectButton.Margin = new Thickness(0d, 8d, 0d, 0d);

        var connectedPanel = new VerticalStackLayout
        {
            Spacing = 12d,
            Children = { connectedChip, details, disconnectButton }
        };
        connectedPanel.SetBinding(VisualElement.IsVisibleProperty, nameof(CrmIntegrationViewModel.IsConnected));

        var loadingIndicator = new ActivityIndicator();
        loadingIndicator.SetBinding(ActivityIndicator.IsRunningProperty, nameof(CrmIntegrationViewModel.IsLoading));
        loadingIndicator.SetBinding(VisualElement.IsVisibleProperty, nameof(CrmIntegrationViewModel.IsLoading));
        loadingIndicator.SetValue(ActivityIndicator.ColorProperty, FindResource("AccentPrimary"));
        loadingIndicator.WidthRequest = 30d;
        loadingIndicator.HeightRequest = 30d;
        loadingIndicator.HorizontalOptions = LayoutOptions.Center;

        var connectionContent = new VerticalStackLayout
        {
            Children = { notConnectedPanel, connectedPanel, loadingIndicator }
        };
        connectionContent.SetValue(StackBase.SpacingProperty, (double)FindResource("SpacingM"));

        var connectionCard = new Card();
        connectionCard.SetValue(Card.TitleProperty, "Connection Status");
        connectionCard.SetValue(ContentView.ContentProperty, connectionContent);

        // Available providers
        Card CreateProviderCard(string name, string description, string buttonText, string commandPath)
        {
            var icon = new Image
            {
                Source = "icon_user",
                WidthRequest = 24d,
                HeightRequest = 24d,
                VerticalOptions = LayoutOptions.Start
            };

            var nameLabel = new Label { Text = name };
            nameLabel.SetValue(VisualElement.StyleProperty, FindResource("TitleSmall"));
            nameLabel.FontAttributes = FontAttributes.Bold;
            nameLabel.SetAppTheme(Label.TextColorProperty, FindResource("TextPrimary"), FindResource("TextPrimaryDark"));

            var descriptionLabel = new Label { Text = description };
            descriptionLabel.SetValue(VisualElement.StyleProperty, FindResource("Caption"));
            descriptionLabel.SetAppTheme(Label.TextColorProperty, FindResource("TextSecondary"), FindResource("TextSecondaryDark"));
            descriptionLabel.LineBreakMode = LineBreakMode.WordWrap;

            var texts = new VerticalStackLayout
            {
                Spacing = 4d,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Children = { nameLabel, descriptionLabel }
            };

            var row = new HorizontalStackLayout
            {
                Spacing = 12d,
                Children = { icon, texts }
            };

            var connectButton = new PillButton();
            connectButton.SetValue(PillButton.TextProperty, buttonText);
            connectButton.SetValue(PillButton.KindProperty, PillButtonKind.Primary);
            connectButton.SetBinding(PillButton.CommandProperty, commandPath);
            connectButton.SetBinding(VisualElement.IsEnabledProperty, nameof(CrmIntegrationViewModel.IsLoading),
                converter: (IValueConverter)FindResource("InvertedBoolConverter"));

            var providerCard = new Card();
            providerCard.SetValue(ContentView.ContentProperty, new VerticalStackLayout
            {
                Spacing = 12d,
                Children = { row, connectButton }
            });
            return providerCard;
        }

        var providersCard = new Card();
        providersCard.SetValue(Card.TitleProperty, "Available Providers");
        providersCard.SetBinding(VisualElement.IsVisibleProperty, nameof(CrmIntegrationViewModel.IsConnected),
            converter: (IValueConverter)FindResource("InvertedBoolConverter"));

        var providersContent = new VerticalStackLayout
        {
            Children =
            {
                CreateProviderCard("HubSpot", "Marketing, sales, and service software", "Connect HubSpot",
                    nameof(CrmIntegrationViewModel.ConnectToHubSpotCommand)),
                CreateProviderCard("Zoho CRM", "Integrated customer relationship management", "Connect Zoho",
                    nameof(CrmIntegrationViewModel.ConnectToZohoCommand))
            }
        };
        providersContent.SetValue(StackBase.SpacingProperty, (double)FindResource("SpacingM"));
        providersCard.SetValue(ContentView.ContentProperty, providersContent);

        // How it works
        var howItWorksLabel = new Label();
        howItWorksLabel.SetValue(VisualElement.StyleProperty, FindResource("Caption"));
        howItWorksLabel.SetAppTheme(Label.TextColorProperty, FindResource("Info"), FindResource("InfoDark"));
        howItWorksLabel.LineBreakMode = LineBreakMode.WordWrap;
        howItWorksLabel.FormattedText = new FormattedString
        {
            Spans =
            {
                new Span { Text = "• Connecting your CRM opens a browser for secure OAuth authentication\n" },
                new Span { Text = "• After authorizing, return to the app\n" },
                new Span { Text = "• Call logs and contacts will automatically sync\n" },
                new Span { Text = "• You can disconnect at any time" }
            }
        };

        var howItWorksContent = new VerticalStackLayout
        {
            Children = { howItWorksLabel }
        };
        howItWorksContent.SetValue(StackBase.SpacingProperty, (double)FindResource("SpacingM"));

        var howItWorksCard = new Card();
        howItWorksCard.SetValue(Card.TitleProperty, "How it works");
        howItWorksCard.SetValue(ContentView.ContentProperty, howItWorksContent);

        var root = new VerticalStackLayout
        {
            Spacing = 16d,
            Children = { header, connectionCard, providersCard, howItWorksCard }
        };

        Content = new ScrollView
        {
            Padding = new Thickness(16d),
            Content = root
        };
    }
}
