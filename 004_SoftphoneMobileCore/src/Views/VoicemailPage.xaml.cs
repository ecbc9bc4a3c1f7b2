/*
 * Hosts the voicemail screen: binds the page to the injected view model, passes appearing and
 * disappearing events to it, and turns failures during construction or appearing into alert
 * dialogs, logging them when a logger was supplied.
 */
using Microsoft.Extensions.Logging;
using Microsoft.Maui.ApplicationModel;
using Softphone.Mobile.Core.ViewModels.Voicemail;

namespace Softphone.Mobile.Core.Views;

public partial class VoicemailPage : ContentPage
{
    private readonly VoicemailViewModel _viewModel;
    private readonly ILogger<VoicemailPage>? _logger;

    /// <summary>
    /// If construction fails, the page shows an alert and then navigates back instead of
    /// rethrowing.
    /// </summary>
    public VoicemailPage(VoicemailViewModel viewModel, ILogger<VoicemailPage>? logger = null)
    {
        try
        {
            InitializeComponent();
            _viewModel = viewModel;
            _logger = logger;
            BindingContext = viewModel;
        }
        catch (Exception ex)
        {
            _logger?.LogError(ex, "Error initializing VoicemailPage");
            DisplayErrorAndGoBack("Initialization Error", 
                $"Failed to initialize voicemail page: {ex.Message}\n\nStack trace: {ex.StackTrace}");
        }
    }

    protected override async void OnAppearing()
    {
        try
        {
            base.OnAppearing();
            // Clears the refresh flag before the view model's own appearing logic runs, so refresh
            // state from an earlier visit is not carried over.
            _viewModel.IsRefreshing = false;
            _viewModel.OnAppearing();
        }
        catch (Exception ex)
        {
            _logger?.LogError(ex, "Error in VoicemailPage.OnAppearing");
            await DisplayAlertAsync("Error Loading Voicemail", 
                $"An error occurred while loading voicemail:\n\n{ex.Message}\n\nStack trace: {ex.StackTrace}", 
                "OK");
        }
    }

    protected override void OnDisappearing()
    {
        base.OnDisappearing();
        _viewModel?.OnDisappearing();
    }

    private async void DisplayErrorAndGoBack(string title, string message)
    {
        try
        {
            // The alert and the Shell navigation are UI work, so both run on the main thread; ".."
            // goes back one level once the alert is dismissed.
            await MainThread.InvokeOnMainThreadAsync(async () =>
            {
                await DisplayAlertAsync(title, message, "OK");
                await Shell.Current.GoToAsync("..");
            });
        }
        catch (Exception ex)
        {
            // This method is async void, so errors are logged here rather than passed to the
            // caller.
            _logger?.LogError(ex, "Error displaying error dialog");
        }
    }
}
