/*
 * Code-behind for a page bound to an injected view model, with four panels switched by tab
 * buttons. Every tab click goes through one routine that closes the voice dropdown, hides all
 * panels, shows the chosen one and restyles the buttons.
 */
using Softphone.Mobile.Core.ViewModels;

namespace Softphone.Mobile.Core.Views;

public partial class AudioPickerPage : ContentPage
{
    private readonly AudioPickerViewModel _viewModel;

    public AudioPickerPage(AudioPickerViewModel viewModel)
    {
        InitializeComponent();
        _viewModel = viewModel;
        // XAML bindings resolve against the view model once this is set.
        BindingContext = _viewModel;
    }

    protected override void OnAppearing()
    {
        base.OnAppearing();
        // Runs after the base handler on every showing of the page, not just the first.
        _viewModel.OnAppearing();
    }

    private void OnLibraryTabClicked(object? sender, EventArgs e)
    {
        ShowTab(LibraryTab, LibraryTabButton);
    }

    private void OnUploadTabClicked(object? sender, EventArgs e)
    {
        ShowTab(UploadTab, UploadTabButton);
    }

    private void OnGenerateTabClicked(object? sender, EventArgs e)
    {
        ShowTab(GenerateTab, GenerateTabButton);
    }

    private void OnRecordTabClicked(object? sender, EventArgs e)
    {
        ShowTab(RecordTab, RecordTabButton);
    }

    private void ShowTab(View tabToShow, Button activeTabButton)
    {
        // Closes any open voice dropdown so it does not stay open across the tab switch.
        VoicePicker.DismissDropdown();

        // Hide all tabs
        LibraryTab.IsVisible = false;
        UploadTab.IsVisible = false;
        GenerateTab.IsVisible = false;
        RecordTab.IsVisible = false;

        // Show selected tab
        tabToShow.IsVisible = true;

        // Update button styles
        var activeStyle = (Style)Resources["TabButtonActive"];
        var inactiveStyle = (Style)Resources["TabButtonInactive"];

        // Buttons are compared by reference, so only the passed button gets the active style.
        LibraryTabButton.Style = LibraryTabButton == activeTabButton ? activeStyle : inactiveStyle;
        UploadTabButton.Style = UploadTabButton == activeTabButton ? activeStyle : inactiveStyle;
        GenerateTabButton.Style = GenerateTabButton == activeTabButton ? activeStyle : inactiveStyle;
        RecordTabButton.Style = RecordTabButton == activeTabButton ? activeStyle : inactiveStyle;
    }
}
