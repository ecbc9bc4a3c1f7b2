/*
 * Shows the transfer targets from TransferPickerViewModel in a layout built entirely in code,
 * where every binding names a view model property and resolves against the binding context the
 * constructor sets. Traffic runs both ways: bindings send tab, search and row taps to the view
 * model's commands, and two view model events come back, ContactTapped to ask how to transfer and
 * CloseRequested to leave. Callers load the targets with InitializeForAccountAsync, since the
 * constructor loads nothing. The page must be pushed modally, because closing pops the modal
 * stack.
 */
using Softphone.Mobile.Core.Controls;
using Softphone.Mobile.Core.ViewModels;
using Softphone.Shared.Models.Messages;

namespace Softphone.Mobile.Core.Views;

/// <summary>
/// Modal page for choosing who an active call is transferred to. Lists the directory and
/// handset contacts of <see cref="TransferPickerViewModel"/> in two tabs with a search field;
/// tapping a contact asks for blind or attended transfer, which confirms the pick. The page
/// closes itself when the view model asks to close.
/// </summary>
public class TransferPickerPage : ContentPage
{
    private readonly TransferPickerViewModel _viewModel;

    public TransferPickerPage(TransferPickerViewModel viewModel)
    {
        _viewModel = viewModel;
        BindingContext = viewModel;
        this.SetBinding(TitleProperty, nameof(TransferPickerViewModel.Title));

        // These handlers are removed only in OnCloseRequested, so until the view model asks to
        // close, it keeps a reference to this page through them.
        _viewModel.ContactTapped += OnContactTapped;
        _viewModel.CloseRequested += OnCloseRequested;

        Content = BuildContent();
    }

    /// <summary>
    /// Loads the targets for the account whose call is being transferred.
    /// </summary>
    public Task InitializeForAccountAsync(Guid? accountId) => _viewModel.InitializeAsync(accountId);

    private async void OnContactTapped(object? sender, TransferContactItem contact)
    {
        // Each constant is both the sheet button's text and the value the chosen string is
        // compared with, so the two cannot drift apart.
        const string blind = "Blind transfer";
        const string attended = "Attended transfer";

        // Cancel returns "Cancel" and a dismissed sheet may return null; neither matches a mode,
        // so nothing is confirmed and the picker stays open for another pick.
        var choice = await DisplayActionSheetAsync($"Transfer to {contact.DisplayName}", "Cancel", null, blind, attended);
        if (choice == blind)
            _viewModel.ConfirmTransfer(contact, TransferMode.Blind);
        else if (choice == attended)
            _viewModel.ConfirmTransfer(contact, TransferMode.Attended);
    }

    private async void OnCloseRequested(object? sender, EventArgs e)
    {
        // Unsubscribing before the awaited pop means a second CloseRequested, raised while the
        // page is still leaving, reaches no handler and cannot pop a second modal page.
        _viewModel.ContactTapped -= OnContactTapped;
        _viewModel.CloseRequested -= OnCloseRequested;
        await Navigation.PopModalAsync();
    }

    private View BuildContent()
    {
        var title = new Label { FontFamily = "OpenSansSemibold", FontSize = 18, VerticalOptions = LayoutOptions.Center };
        title.SetBinding(Label.TextProperty, nameof(TransferPickerViewModel.Title));
        title.SetDynamicResource(Label.TextColorProperty, "TextPrimary");

        var cancel = new Button { Text = "Cancel", BackgroundColor = Colors.Transparent };
        cancel.SetDynamicResource(Button.TextColorProperty, "AccentPrimary");
        cancel.SetBinding(Button.CommandProperty, nameof(TransferPickerViewModel.CancelCommand));

        var header = new Grid
        {
            Padding = new Thickness(16, 12, 8, 4),
            ColumnDefinitions = { new ColumnDefinition(GridLength.Star), new ColumnDefinition(GridLength.Auto) }
        };
        header.Add(title, 0, 0);
        header.Add(cancel, 1, 0);

        var tabs = new Grid
        {
            Padding = new Thickness(16, 4),
            ColumnSpacing = 8,
            ColumnDefinitions = { new ColumnDefinition(GridLength.Star), new ColumnDefinition(GridLength.Star) }
        };
        // SelectTabCommand gets the tab as a string parameter, "0" for Directory and "1" for
        // Handset, not as a number.
        tabs.Add(CreateTabButton("Directory", "0"), 0, 0);
        tabs.Add(CreateTabButton("Handset", "1"), 1, 0);

        var search = new SearchField { Placeholder = "Search name or number", Margin = new Thickness(8, 4) };
        search.SetBinding(SearchField.TextProperty, nameof(TransferPickerViewModel.SearchText));

        var list = new CollectionView
        {
            SelectionMode = SelectionMode.None,
            ItemTemplate = new DataTemplate(CreateContactRow)
        };
        // The list shows the view model's FilteredItems; the search field only writes SearchText,
        // and the page does no filtering itself.
        list.SetBinding(ItemsView.ItemsSourceProperty, nameof(TransferPickerViewModel.FilteredItems));

        var loading = new ActivityIndicator { HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Start };
        loading.SetBinding(ActivityIndicator.IsRunningProperty, nameof(TransferPickerViewModel.IsBusy));

        var root = new Grid
        {
            RowDefinitions =
            {
                new RowDefinition(GridLength.Auto),
                new RowDefinition(GridLength.Auto),
                new RowDefinition(GridLength.Auto),
                new RowDefinition(GridLength.Star)
            }
        };
        root.SetDynamicResource(BackgroundColorProperty, "SurfacePrimary");
        root.Add(header, 0, 0);
        root.Add(tabs, 0, 1);
        root.Add(search, 0, 2);
        root.Add(list, 0, 3);
        // The indicator shares row 3 with the list and is added after it, so it is drawn over the
        // top of the list while IsBusy is true instead of taking space of its own.
        root.Add(loading, 0, 3);
        return root;
    }

    private static Button CreateTabButton(string text, string tab)
    {
        var button = new Button { Text = text, CornerRadius = 8, CommandParameter = tab };
        button.SetBinding(Button.CommandProperty, nameof(TransferPickerViewModel.SelectTabCommand));
        button.SetDynamicResource(BackgroundColorProperty, "AccentSecondary");
        button.SetDynamicResource(Button.TextColorProperty, "AccentOnSecondary");
        return button;
    }

    /// <summary>
    /// One contact: its initials in a circle, name, and where it came from over its number.
    /// The tap runs the view model's SelectContactCommand with the row's contact.
    /// </summary>
    private static object CreateContactRow()
    {
        var initials = new Label
        {
            FontFamily = "OpenSansSemibold",
            HorizontalOptions = LayoutOptions.Center,
            VerticalOptions = LayoutOptions.Center
        };
        initials.SetBinding(Label.TextProperty, nameof(TransferContactItem.Initials));
        initials.SetDynamicResource(Label.TextColorProperty, "AccentOnSecondary");

        // A 40 by 40 box with a corner radius of 20, half its side, rounds into a full circle.
        var circle = new Border
        {
            WidthRequest = 40,
            HeightRequest = 40,
            StrokeThickness = 0,
            StrokeShape = new Microsoft.Maui.Controls.Shapes.RoundRectangle { CornerRadius = 20 },
            Content = initials
        };
        circle.SetDynamicResource(BackgroundColorProperty, "AccentSecondary");

        var row = new ListItemRow { LeadingContent = circle };
        row.SetBinding(ListItemRow.TitleProperty, nameof(TransferContactItem.DisplayName));
        row.SetBinding(ListItemRow.SubtitleProperty, nameof(TransferContactItem.Number));
        row.SetBinding(ListItemRow.DetailProperty, nameof(TransferContactItem.Subtitle));
        // Each row's binding context is its TransferContactItem, so the command is found by
        // walking up to the nearest ancestor whose binding context is a TransferPickerViewModel,
        // which here is the page.
        row.SetBinding(ListItemRow.TapCommandProperty, new Binding(
            nameof(TransferPickerViewModel.SelectContactCommand),
            source: new RelativeBindingSource(RelativeBindingSourceMode.FindAncestorBindingContext, typeof(TransferPickerViewModel))));
        // SelfPath passes the row's own binding context, the TransferContactItem, as the command
        // parameter.
        row.SetBinding(ListItemRow.TapCommandParameterProperty, Binding.SelfPath);
        return row;
    }
}
