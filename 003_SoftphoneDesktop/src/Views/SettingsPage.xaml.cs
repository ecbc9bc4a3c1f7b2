using Softphone.Desktop.ViewModels;

namespace Softphone.Desktop.Views;

public partial class SettingsPage : ContentView
{
    private readonly SettingsViewModel _viewModel;

    public SettingsPage(SettingsViewModel viewModel)
    {
        InitializeComponent();
        // The sections are built in code (the two other parts of this class) under the XAML's
        // accounts button.
        SettingsSections.Children.Add(BuildSettingsLayout());
        SettingsSections.Children.Add(CreateDesktopSettingsLayout());
        _viewModel = viewModel;
        // Bindings in the XAML resolve against the injected view model.
        BindingContext = viewModel;
    }

    /// <summary>
    /// Does nothing if no DesktopShellPage is found among the ancestors, for example before this
    /// view is attached to a parent.
    /// </summary>
    private void OnManageAccountsClicked(object? sender, EventArgs e)
    {
        // Walk up the parent tree looking for the DesktopShellPage
        Element? parent = Parent;
        while (parent is not null)
        {
            if (parent is DesktopShellPage shellPage)
            {
                shellPage.ShowAccountsPage();
                return;
            }
            parent = parent.Parent;
        }
    }
}
