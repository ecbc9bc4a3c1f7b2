using Softphone.Shared.ViewModels;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Shapes;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Graphics;

namespace Softphone.Desktop.Views;

/// <summary>
/// Inline panel for displaying incoming call information (used in expanded mode)
/// </summary>
public partial class IncomingCallPanel : ContentView
{
    /// <summary>
    /// The caller supplies and owns the view model; this panel never subscribes to its events, so
    /// closing it is left to the host.
    /// </summary>
    public IncomingCallPanel(IncomingCallViewModel viewModel)
    {
        InitializeComponent();
        BindingContext = viewModel;
    }
}
