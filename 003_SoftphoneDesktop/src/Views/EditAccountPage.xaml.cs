/*
 * Builds the XAML-defined view and makes the injected view model its binding source.
 */
using Softphone.Desktop.ViewModels;

namespace Softphone.Desktop.Views;

public partial class EditAccountPage : ContentView
{
    public EditAccountPage(EditAccountViewModel viewModel)
    {
        InitializeComponent();
        BindingContext = viewModel;
    }
}
