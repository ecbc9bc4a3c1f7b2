/*
 * Copies navigation query values into the injected view model and runs the view model's
 * initialization the first time the page appears. In ApplyQueryAttributes, text values are
 * URI-unescaped and only assigned when non-blank, and Guid values only when they parse.
 * OnAppearing calls InitializeAsync once, guarded by a flag.
 */
using Softphone.Mobile.Core.ViewModels;

namespace Softphone.Mobile.Core.Views;

public partial class AddContactPage : ContentPage, IQueryAttributable
{
    private readonly AddContactViewModel _viewModel;
    private bool _initialized;

    public AddContactPage(AddContactViewModel viewModel)
    {
        InitializeComponent();

        _viewModel = viewModel;
        BindingContext = viewModel;
    }

    public void ApplyQueryAttributes(IDictionary<string, object> query)
    {
        if (query.TryGetValue("number", out var number))
        {
            // Percent-encoded input is decoded, so "%2B100" becomes "+100"; a null or whitespace
            // result leaves the existing Number untouched.
            var decoded = Uri.UnescapeDataString(number?.ToString() ?? string.Empty);
            if (!string.IsNullOrWhiteSpace(decoded))
            {
                _viewModel.Number = decoded;
            }
        }

        if (query.TryGetValue("name", out var name))
        {
            var decoded = Uri.UnescapeDataString(name?.ToString() ?? string.Empty);
            if (!string.IsNullOrWhiteSpace(decoded))
            {
                _viewModel.Name = decoded;
            }
        }

        // An id that is absent or not a valid Guid is skipped without error, and the view model
        // keeps its current value.
        if (query.TryGetValue("accountId", out var accountId) &&
            Guid.TryParse(accountId?.ToString(), out var parsedAccountId))
        {
            _viewModel.PendingAccountId = parsedAccountId;
        }

        if (query.TryGetValue("directoryId", out var directoryId) &&
            Guid.TryParse(directoryId?.ToString(), out var parsedDirectoryId))
        {
            _viewModel.EditDirectoryId = parsedDirectoryId;
        }

        if (query.TryGetValue("entryId", out var entryId) &&
            Guid.TryParse(entryId?.ToString(), out var parsedEntryId))
        {
            _viewModel.EditEntryId = parsedEntryId;
        }
    }

    protected override async void OnAppearing()
    {
        base.OnAppearing();

        if (_initialized)
        {
            return;
        }

        // The flag is set before awaiting, so a repeat OnAppearing during the await returns early
        // instead of starting a second initialization.
        _initialized = true;
        await _viewModel.InitializeAsync();
    }
}
