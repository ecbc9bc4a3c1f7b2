using Softphone.Mobile.Core.ViewModels.Voicemail;

namespace Softphone.Desktop.Views;

/// <summary>
/// The Voicemail section of the desktop shell. It shows the shared voicemail page's content
/// (list, player, delete, call back) in the shell's content area, bound to the same view model.
/// </summary>
public class VoicemailPage : ContentView
{
    private readonly VoicemailViewModel _viewModel;

    public VoicemailPage(VoicemailViewModel viewModel)
    {
        _viewModel = viewModel;
        var page = new Softphone.Mobile.Core.Views.VoicemailPage(viewModel);
        // A view has one parent, so the page gives up its content before this view takes it.
        var content = page.Content;
        page.Content = null!;
        BindingContext = viewModel;
        Content = content;
    }

    /// <summary>Called by the shell when the section is shown; loads the accounts and voicemail.</summary>
    public void OnActivated()
    {
        _viewModel.IsRefreshing = false;
        _viewModel.OnAppearing();
    }
}
