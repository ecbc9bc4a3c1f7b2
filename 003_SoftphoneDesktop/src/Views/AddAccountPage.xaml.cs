using Microsoft.Maui.Controls;
using Softphone.Desktop.ViewModels;
using Softphone.Mobile.Core.Controls;

namespace Softphone.Desktop.Views;

/// <summary>
/// Add Account page.
/// Provides fields for display name, username, outbound display name, password, server address, and port.
/// </summary>
public partial class AddAccountPage : ContentView
{
    /// <summary>
    /// The view model is injected rather than created here.
    /// </summary>
    public AddAccountPage(AddAccountViewModel viewModel)
    {
        InitializeComponent();
        // Set after InitializeComponent so the compiled bindings (x:DataType AddAccountViewModel)
        // resolve against the injected view model.
        BindingContext = viewModel;
    }
}
