/*
 * Loads the panel's markup, then makes the supplied view model the source its bindings read from.
 */
namespace Softphone.Desktop.Views;

using Microsoft.Maui.Controls;

using Softphone.Shared.ViewModels;

public partial class ActiveCallPanel : ContentView
{
   public ActiveCallPanel(ActiveCallViewModel viewModel)
   {
      InitializeComponent();
      BindingContext = viewModel;
   }
}
