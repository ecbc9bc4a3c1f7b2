/*
 * Builds the dial screen in code (account header, add-account panel, number entry, keypad, call
 * and hang-up buttons, account picker overlay), wiring each control to DialViewModel through path
 * bindings and data triggers made by CreateTrigger.
 */
using System;
using System.Collections.Generic;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Shapes;
using Microsoft.Maui.Graphics;
using Softphone.Shared.ViewModels;

namespace Softphone.Mobile.Core.Views;

public partial class DialPage : ContentPage, IQueryAttributable
{
    public required DialViewModel ViewModel { get; init; }

    private static readonly TimeSpan DebounceInterval = TimeSpan.FromMilliseconds(150);

    protected override void OnAppearing()
    {
        base.OnAppearing();
    }

    protected override void OnDisappearing()
    {
        base.OnDisappearing();
    }

    void IQueryAttributable.ApplyQueryAttributes(IDictionary<string, object> query)
    {
        // Only a non-empty string under "number" replaces the number, so navigating without one
        // keeps the current number.
        if (query.TryGetValue("number", out var raw) && raw is string number && !string.IsNullOrEmpty(number))
            ViewModel.PhoneNumber = number;
    }

    private void InitializeComponent()
    {
        // Account header: connection state of the selected account, tap to switch accounts.
        var statusDot = new Ellipse
        {
            WidthRequest = 10,
            HeightRequest = 10,
            Fill = new SolidColorBrush(Colors.Gray),
            VerticalOptions = LayoutOptions.Center
        };
        statusDot.Triggers.Add(CreateTrigger(typeof(Ellipse), nameof(DialViewModel.CanMakeCall), true, Shape.FillProperty, new SolidColorBrush(Colors.Green)));
        statusDot.Triggers.Add(CreateTrigger(typeof(Ellipse), nameof(DialViewModel.IsConnecting), true, Shape.FillProperty, new SolidColorBrush(Colors.Orange)));

        var statusLabel = new Label
        {
            FontSize = 13,
            TextColor = Colors.Gray,
            VerticalOptions = LayoutOptions.Center
        };
        statusLabel.Triggers.Add(CreateTrigger(typeof(Label), nameof(DialViewModel.CanMakeCall), true, Label.TextColorProperty, Colors.Green));
        statusLabel.SetBinding(Label.TextProperty, nameof(DialViewModel.CallStatus));

        var connectingIndicator = new ActivityIndicator
        {
            WidthRequest = 16,
            HeightRequest = 16,
            VerticalOptions = LayoutOptions.Center
        };
        connectingIndicator.SetBinding(ActivityIndicator.IsRunningProperty, nameof(DialViewModel.IsConnecting));
        connectingIndicator.SetBinding(VisualElement.IsVisibleProperty, nameof(DialViewModel.IsConnecting));

        var chevron = new Label
        {
            Text = "▾",
            FontSize = 16,
            VerticalOptions = LayoutOptions.Center
        };
        chevron.Triggers.Add(CreateTrigger(typeof(Label), "Accounts.Count", 0, VisualElement.IsVisibleProperty, false));

        var accountHeader = new Border
        {
            Padding = new Thickness(12, 8),
            StrokeShape = new RoundRectangle { CornerRadius = 16 },
            HorizontalOptions = LayoutOptions.Center,
            Content = new HorizontalStackLayout
            {
                Spacing = 8,
                Children = { statusDot, statusLabel, connectingIndicator, chevron }
            }
        };
        accountHeader.Triggers.Add(CreateTrigger(typeof(Border), "Accounts.Count", 0, VisualElement.IsVisibleProperty, false));
        var accountTap = new TapGestureRecognizer();
        accountTap.SetBinding(TapGestureRecognizer.CommandProperty, nameof(DialViewModel.ShowAccountSelectorCommand));
        accountHeader.GestureRecognizers.Add(accountTap);

        // Shown only while no account has been set up.
        var addAccountButton = new Button { Text = "Add account" };
        addAccountButton.SetBinding(Button.CommandProperty, nameof(DialViewModel.NavigateToAccountsCommand));

        var noAccountPanel = new VerticalStackLayout
        {
            Spacing = 12,
            IsVisible = false,
            HorizontalOptions = LayoutOptions.Center,
            Children = { addAccountButton }
        };
        noAccountPanel.Triggers.Add(CreateTrigger(typeof(VerticalStackLayout), "Accounts.Count", 0, VisualElement.IsVisibleProperty, true));

        // Number entry.
        var numberEntry = PhoneNumberDisplay = new Entry
        {
            FontSize = 32,
            Keyboard = Keyboard.Telephone,
            HorizontalTextAlignment = TextAlignment.Center
        };
        numberEntry.SetBinding(Entry.TextProperty, nameof(DialViewModel.PhoneNumber), BindingMode.TwoWay);
        numberEntry.Triggers.Add(CreateTrigger(typeof(Entry), nameof(DialViewModel.PhoneNumber), null, Entry.FontSizeProperty, 20d));
        numberEntry.Triggers.Add(CreateTrigger(typeof(Entry), nameof(DialViewModel.PhoneNumber), string.Empty, Entry.FontSizeProperty, 20d));

        // Keypad.
        var keypad = new Grid
        {
            ColumnSpacing = 16,
            RowSpacing = 16,
            HorizontalOptions = LayoutOptions.Center
        };
        for (var column = 0; column < 3; column++)
            keypad.ColumnDefinitions.Add(new ColumnDefinition(new GridLength(72)));
        for (var row = 0; row < 4; row++)
            keypad.RowDefinitions.Add(new RowDefinition(new GridLength(72)));

        string[] keys = { "1", "2", "3", "4", "5", "6", "7", "8", "9", "*", "0", "#" };
        for (var index = 0; index < keys.Length; index++)
        {
            var key = new Button
            {
                Text = keys[index],
                FontSize = 28,
                CornerRadius = 36,
                CommandParameter = keys[index]
            };
            key.SetBinding(Button.CommandProperty, nameof(DialViewModel.AddDigitCommand));
            keypad.Add(key, index % 3, index / 3);
        }

        // Call and hang-up buttons.
        var callButton = new Button
        {
            BackgroundColor = Colors.Green,
            TextColor = Colors.White,
            CornerRadius = 32,
            HeightRequest = 64,
            WidthRequest = 200,
            HorizontalOptions = LayoutOptions.Center
        };
        callButton.Triggers.Add(CreateTrigger(typeof(Button), nameof(DialViewModel.HasActiveCall), true, VisualElement.IsVisibleProperty, false));
        callButton.SetBinding(Button.TextProperty, nameof(DialViewModel.DialButtonText));
        callButton.SetBinding(Button.CommandProperty, nameof(DialViewModel.MakeCallCommand));
        callButton.SetBinding(VisualElement.IsEnabledProperty, nameof(DialViewModel.CanAttemptCall));
        callButton.Triggers.Add(CreateTrigger(typeof(Button), nameof(DialViewModel.CanAttemptCall), false, VisualElement.OpacityProperty, 0.5));

        var hangupButton = new Button
        {
            Text = "✕",
            BackgroundColor = Colors.Red,
            TextColor = Colors.White,
            CornerRadius = 32,
            HeightRequest = 64,
            WidthRequest = 200,
            HorizontalOptions = LayoutOptions.Center
        };
        hangupButton.SetBinding(VisualElement.IsVisibleProperty, nameof(DialViewModel.HasActiveCall));
        hangupButton.SetBinding(Button.CommandProperty, nameof(DialViewModel.HangupCallCommand));

        var mainLayout = new VerticalStackLayout
        {
            Padding = new Thickness(20),
            Spacing = 20,
            Children = { accountHeader, noAccountPanel, numberEntry, keypad, callButton, hangupButton }
        };

        // Account selector overlay.
        var accountList = new CollectionView { SelectionMode = SelectionMode.Single };
        accountList.SetBinding(ItemsView.ItemsSourceProperty, nameof(DialViewModel.Accounts));
        accountList.SetBinding(SelectableItemsView.SelectedItemProperty, nameof(DialViewModel.SelectedAccount));

        var accountSelector = new Border
        {
            BackgroundColor = Colors.White,
            Padding = new Thickness(16),
            StrokeShape = new RoundRectangle { CornerRadius = 12 },
            VerticalOptions = LayoutOptions.Center,
            Margin = new Thickness(24),
            Content = accountList
        };
        accountSelector.SetBinding(VisualElement.IsVisibleProperty, nameof(DialViewModel.IsAccountSelectorVisible));

        Content = new Grid
        {
            Children = { new ScrollView { Content = mainLayout }, accountSelector }
        };
    }

    /// <summary>
    /// The setter applies while the bound path equals value. For example, "Accounts.Count" equal to
    /// 0 hides the header.
    /// </summary>
    private static DataTrigger CreateTrigger(Type targetType, string path, object? value, BindableProperty property, object setterValue)
    {
        return new DataTrigger(targetType)
        {
            Binding = new Binding(path),
            Value = value,
            Setters = { new Setter { Property = property, Value = setterValue } }
        };
    }
}
