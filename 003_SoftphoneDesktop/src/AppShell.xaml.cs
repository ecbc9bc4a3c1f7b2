using System;
using System.Web;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using Softphone.Desktop.ViewModels;
using Softphone.Desktop.Views;
using Softphone.Mobile.Core.Views;

namespace Softphone.Desktop
{
    public partial class AppShell : Shell
    {
        private readonly MainViewModel _viewModel;
        private readonly IServiceProvider _serviceProvider;
        private bool _disposed;

        public AppShell(MainViewModel viewModel, IServiceProvider serviceProvider)
        {
            InitializeComponent();
            
            _viewModel = viewModel;
            _serviceProvider = serviceProvider;
            
            BindingContext = _viewModel;
            
            // Wire up dispose when shell is unloaded
            this.Unloaded += OnShellUnloaded;
            
            // Register call page routes for navigation
            Routing.RegisterRoute("IncomingCallPage", typeof(Views.IncomingCallPage));
            Routing.RegisterRoute("ActiveCallPage", typeof(Views.ActiveCallPage));
            
            // Register mobile page routes for navigation from DesktopShellPage tabs
            Routing.RegisterRoute("CallHistoryDetail", typeof(CallHistoryDetailPage));
            Routing.RegisterRoute("voicemail-settings", typeof(VoicemailSettingsPage));

            // Handle custom navigation for dial pad on desktop
            Navigating += OnShellNavigating;
        }

        private void OnShellNavigating(object? sender, ShellNavigatingEventArgs e)
        {
            // Only locations starting with "//main/dial" (the dial tab the shared view models ask
            // for) are intercepted; every other navigation proceeds untouched.
            if (e.Target?.Location?.OriginalString?.StartsWith("//main/dial") == true)
            {
                // Cancelled because the dial pad is reached through the desktop shell page, not a
                // registered route.
                e.Cancel();
                
                // Extract number
                var uri = new Uri("http://dummy" + e.Target.Location.OriginalString.Replace("//main/dial", "/dial"));
                // The placeholder host lets the relative location parse as an absolute Uri.
                // Swapping "//main/dial" for "/dial" keeps dial in the path, not the host. A missing
                // key gives a null number.
                var query = HttpUtility.ParseQueryString(uri.Query);
                
                var number = query["number"];
                // Only the exact lowercase "true" enables autodial.
                var autodial = query["autodial"] == "true";

                // Queued so the new navigation runs after this cancelled one finishes.
                MainThread.BeginInvokeOnMainThread(async () =>
                {
                    await GoToAsync("//desktop-shell");
                    if (CurrentPage is DesktopShellPage desktopShell)
                    {
                        desktopShell.NavigateToDialWithNumber(number, autodial);
                    }
                });
            }
        }

        private void OnShellUnloaded(object? sender, EventArgs e)
        {
            // Ensures the view model is disposed only once.
            if (_disposed) return;
            _disposed = true;
            
            // Unwire the event handler
            this.Unloaded -= OnShellUnloaded;
            
            // Dispose the view model
            _viewModel.Dispose();
        }
    }
}
