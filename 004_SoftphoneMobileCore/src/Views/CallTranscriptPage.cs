/*
 * Page that builds its layout, then binds it to the supplied transcript view model.
 */
using Softphone.Shared.ViewModels;

namespace Softphone.Mobile.Core.Views;

public partial class CallTranscriptPage : ContentPage
{
    public CallTranscriptPage(CallTranscriptViewModel viewModel)
    {
        InitializeComponent();
        BindingContext = viewModel;
    }
}
