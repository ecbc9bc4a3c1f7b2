using System;
using Microsoft.Extensions.Logging;
using Microsoft.Maui.Controls;
using Softphone.Mobile.Core.Controls;
using Softphone.Shared.ViewModels;

namespace Softphone.Mobile.Core.Views
{
    /// <summary>
    /// Call history page displaying all phone calls.
    /// </summary>
    public partial class CallHistoryPage : ContentPage
    {
        private readonly CallHistoryViewModel _viewModel;
        private readonly ILogger<CallHistoryPage>? _logger;

        /// <summary>
        /// Initializes a new instance of the <see cref="CallHistoryPage"/> class.
        /// </summary>
        /// <param name="viewModel">The call history view model.</param>
        /// <param name="logger">The logger instance.</param>
        public CallHistoryPage(
            CallHistoryViewModel viewModel,
            ILogger<CallHistoryPage>? logger = null)
        {
            InitializeComponent();

            _viewModel = viewModel;
            _logger = logger;
            // Set after the fields so the XAML bindings, which use compiled bindings typed as
            // CallHistoryViewModel, resolve against this view model.
            this.BindingContext = viewModel;
        }

        /// <summary>
        /// Called when the page appears.
        /// </summary>
        protected override async void OnAppearing()
        {
            base.OnAppearing();

            // Clear the IsRefreshing flag when returning to this page
            _viewModel.IsRefreshing = false;

            // Accounts load before history, so the selected-account filter is in place before
            // records are fetched. Both awaits run again each time the page reappears. Because
            // async void, an exception here is not observed by a caller.
            await _viewModel.LoadAccountsAsync();
            await _viewModel.LoadCallHistoryAsync();
        }

        /// <summary>
        /// Hides the keyboard when the search button is pressed.
        /// </summary>
        private void OnSearchButtonPressed(object? sender, EventArgs e)
        {
            // Skips senders that are not a SearchField.
            if (sender is SearchField searchField)
            {
                searchField.DismissKeyboard();
            }
        }

        /// <summary>
        /// Dismisses the keyboard when the history list is scrolled.
        /// </summary>
        private void OnHistoryListScrolled(object? sender, ItemsViewScrolledEventArgs e)
        {
            // Only dismisses when the search field holds focus, so plain scrolling without an open
            // keyboard does nothing extra.
            if (HistorySearchBar?.IsSearchFocused == true)
            {
                HistorySearchBar.DismissKeyboard();
            }
        }
    }
}
