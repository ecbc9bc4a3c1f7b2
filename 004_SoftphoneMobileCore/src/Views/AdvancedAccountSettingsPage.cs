/*
 * Shows a page of advanced account settings whose controls take their values from the view model
 * the caller passes in.
 */
namespace Softphone.Mobile.Core.Views {
    public partial class AdvancedAccountSettingsPage : Microsoft.Maui.Controls.ContentPage {
        public AdvancedAccountSettingsPage(Softphone.Mobile.Core.ViewModels.Account.AdvancedAccountSettingsViewModel viewModel) {
            InitializeComponent();
            // Bindings declared in the page's markup read from this view model.
            BindingContext = viewModel;
        }
    }
}
