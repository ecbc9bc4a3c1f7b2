/*
 * Builds a searchable, tabbed list of call-transfer targets from shared address book and device
 * contacts, and reports which target was chosen. InitializeAsync loads once. It merges both
 * sources into _allItems, sorted with directory entries first and then by name. ApplyFilter
 * rebuilds FilteredItems from that list when the tab changes, or 150 ms after the search text
 * stops changing. Tapping a row only raises ContactTapped. ConfirmTransfer broadcasts a
 * ContactSelectedForTransferMessage and then raises CloseRequested, while Cancel raises
 * CloseRequested without sending anything.
 */
using System.Collections.ObjectModel;
using System.Text.RegularExpressions;
using System.Windows.Input;
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.Extensions.Logging;
using Softphone.Mobile.Core.Services;
using Softphone.Shared.Data.Entities;
using Softphone.Shared.Models.Messages;
using Softphone.Shared.Services;
using Softphone.Shared.Services.Interfaces;

namespace Softphone.Mobile.Core.ViewModels;

/// <summary>
/// View model for the transfer picker modal. Lists address book contacts and device
/// contacts, supports free-text search, raises <see cref="ContactTapped"/> on selection,
/// and on confirmation sends a <see cref="ContactSelectedForTransferMessage"/> and
/// dismisses.
/// </summary>
public class TransferPickerViewModel : BaseViewModel
{
    private readonly ISharedAddressBookService _sharedAddressBookService;
    private readonly IContactsPreloadService _contactsPreloadService;
    private readonly ITokenManager _tokenManager;

    /// <summary>
    /// Holds every loaded contact from both sources. InitializeAsync replaces the whole list, and
    /// ApplyFilter only reads it.
    /// </summary>
    private List<TransferContactItem> _allItems = new();

    /// <summary>
    /// The bound list is cleared and refilled on every ApplyFilter pass rather than updated item by
    /// item.
    /// </summary>
    public ObservableCollection<TransferContactItem> FilteredItems { get; } = new();

    private int _selectedTab;
    public int SelectedTab
    {
        get => _selectedTab;
        // This setter is private and is reached only through SelectTabCommand.
        private set
        {
            // The list is refiltered only when the tab value actually changes.
            if (SetProperty(ref _selectedTab, value))
            {
                ApplyFilter();
            }
        }
    }

    private string _searchText = string.Empty;
    /// <summary>
    /// Trimming makes whitespace-only text count as empty, which matches how ApplyFilter treats the
    /// term.
    /// </summary>
    public bool IsSearchEmpty => string.IsNullOrEmpty(_searchText.Trim());

    public string SearchText
    {
        get => _searchText;
        set
        {
            if (SetProperty(ref _searchText, value))
            {
                // IsSearchEmpty is computed from _searchText, so its change has to be announced by
                // hand.
                OnPropertyChanged(nameof(IsSearchEmpty));
                ScheduleFilter();
            }
        }
    }

    private void ScheduleFilter()
    {
        // Cancelling the previous token drops the pending refresh from the earlier keystroke. As a
        // result, only text left unchanged for FilterDebounceMs triggers ApplyFilter.
        _filterDebounce?.Cancel();
        _filterDebounce = new CancellationTokenSource();
        var token = _filterDebounce.Token;

        Task.Delay(FilterDebounceMs, token).ContinueWith(_ =>
        {
            // OnlyOnRanToCompletion skips this step when the delay was cancelled. The work is sent
            // to the main thread because ApplyFilter changes the UI-bound FilteredItems.
            Microsoft.Maui.ApplicationModel.MainThread.BeginInvokeOnMainThread(ApplyFilter);
        }, token, TaskContinuationOptions.OnlyOnRanToCompletion, TaskScheduler.Default);
    }

    public ICommand SelectContactCommand { get; }
    public ICommand ClearSearchCommand { get; }
    public ICommand CancelCommand { get; }
    public ICommand SelectTabCommand { get; }

    public event EventHandler<TransferContactItem>? ContactTapped;
    public event EventHandler? CloseRequested;

    /// <summary>
    /// This cap applies only to the tab view with an empty search. Search results are never capped.
    /// </summary>
    private const int MaxUnfilteredItems = 100;
    private const int FilterDebounceMs = 150;
    private CancellationTokenSource? _filterDebounce;
    /// <summary>
    /// Set before the first await, so a second InitializeAsync call returns at once even while
    /// loading is still in progress. It stays true after a failed load, so loading is not retried.
    /// </summary>
    private bool _isLoaded;

    public TransferPickerViewModel(
        ILogger<TransferPickerViewModel> logger,
        ISharedAddressBookService sharedAddressBookService,
        IContactsPreloadService contactsPreloadService,
        ITokenManager tokenManager)
        : base(logger)
    {
        _sharedAddressBookService = sharedAddressBookService;
        _contactsPreloadService = contactsPreloadService;
        _tokenManager = tokenManager;

        Title = "Transfer Call";

        SelectContactCommand = new Command<TransferContactItem>(OnContactSelected);
        ClearSearchCommand = new Command(() => SearchText = string.Empty);
        CancelCommand = new Command(() => CloseRequested?.Invoke(this, EventArgs.Empty));
        // The tab string comes from the view. Text that is not a number falls back to 0, the
        // directory tab, and any nonzero value shows device contacts.
        SelectTabCommand = new Command<string>(tab => SelectedTab = int.TryParse(tab, out var t) ? t : 0);
    }

    /// <summary>
    /// Loads and merges address book and device contacts. Idempotent after the first call.
    /// </summary>
    public async Task InitializeAsync(Guid? accountId)
    {
        if (_isLoaded) return;
        _isLoaded = true;

        await ExecuteAsync(async () =>
        {
            var items = new List<TransferContactItem>();

            // If the phone system lookup fails or returns no context, the address book falls back
            // to the unscoped query below.
            Guid? phoneSystemId = null;
            if (accountId.HasValue)
            {
                try
                {
                    var ctx = await _tokenManager.GetExtensionContextAsync(accountId.Value);
                    phoneSystemId = ctx?.PhoneSystemId;
                }
                catch (Exception ex)
                {
                    _logger.LogWarning(ex, "[TransferPicker] Could not resolve phone system for account {AccountId}", accountId);
                }
            }

            try
            {
                List<CachedAddressBookContact> addressBook;
                if (phoneSystemId.HasValue)
                {
                    addressBook = await _sharedAddressBookService.GetContactsForPhoneSystemAsync(phoneSystemId.Value);
                }
                else
                {
                    // Passing null for directoryIds requests contacts without restricting them to
                    // specific directories.
                    addressBook = await _sharedAddressBookService.GetContactsAsync(directoryIds: null);
                }

                foreach (var c in addressBook)
                {
                    // Entries without a number are skipped because a transfer needs something to
                    // dial. An empty DirectoryName falls back to EntryType as the subtitle.
                    if (string.IsNullOrWhiteSpace(c.Number)) continue;
                    items.Add(new TransferContactItem
                    {
                        DisplayName = c.Name,
                        Number = c.Number,
                        Subtitle = string.IsNullOrEmpty(c.DirectoryName) ? c.EntryType : c.DirectoryName,
                        Source = TransferContactSource.Directory,
                        Initials = GetInitials(c.Name)
                    });
                }
            }
            catch (Exception ex)
            {
                _logger.LogWarning(ex, "[TransferPicker] Failed to load address book contacts");
            }

            // Each source loads in its own try block, so a failure in one still leaves the other's
            // contacts listed.
            try
            {
                var deviceContacts = _contactsPreloadService.GetPreloadedDeviceContacts();
                if (deviceContacts != null)
                {
                    foreach (var c in deviceContacts)
                    {
                        if (string.IsNullOrWhiteSpace(c.PhoneNumber)) continue;
                        // Only a null Company becomes "Handset". An empty string is kept as the
                        // subtitle.
                        items.Add(new TransferContactItem
                        {
                            DisplayName = c.DisplayName,
                            Number = c.PhoneNumber,
                            Subtitle = c.Company ?? "Handset",
                            Source = TransferContactSource.Device,
                            Initials = GetInitials(c.DisplayName)
                        });
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.LogWarning(ex, "[TransferPicker] Failed to load device contacts");
            }

            // The sort key puts Directory (0) before Device (1), then orders by name ignoring
            // case. This order decides which 100 entries the unfiltered tab view keeps.
            _allItems = items
                .OrderBy(i => i.Source == TransferContactSource.Device ? 1 : 0)
                .ThenBy(i => i.DisplayName, StringComparer.OrdinalIgnoreCase)
                .ToList();

            ApplyFilter();
        }, "Loading contacts", showLoading: false);
    }

    private void ApplyFilter()
    {
        var term = _searchText.Trim();
        FilteredItems.Clear();

        // With no search term, only the selected tab's source is shown, capped at
        // MaxUnfilteredItems. A non-empty term searches both sources regardless of the tab.
        if (string.IsNullOrEmpty(term))
        {
            var tabSource = _selectedTab == 0
                ? TransferContactSource.Directory
                : TransferContactSource.Device;

            var sourceItems = _allItems
                .Where(i => i.Source == tabSource)
                .Take(MaxUnfilteredItems)
                .ToList();

            foreach (var item in sourceItems)
                FilteredItems.Add(item);
        }
        else
        {
            // A contact matches if the term appears anywhere in its name, number or subtitle,
            // ignoring case.
            var filtered = _allItems.Where(i =>
                i.DisplayName.Contains(term, StringComparison.OrdinalIgnoreCase) ||
                i.Number.Contains(term, StringComparison.OrdinalIgnoreCase) ||
                (i.Subtitle?.Contains(term, StringComparison.OrdinalIgnoreCase) ?? false)
            ).ToList();

            // A "Dial" row is added above the matches when the term has at least 2 characters and
            // is made only of digits, +, -, parentheses, whitespace, # or *. It is left out if a
            // matched contact's number equals the term once spaces are removed. For example, "555
            // 1234" against a contact numbered "5551234" adds no row, while "55" with no exact
            // match adds "Dial 55".
            if (term.Length >= 2 && _phonePattern.IsMatch(term) &&
                !filtered.Any(i => string.Equals(i.Number.Replace(" ", ""), term.Replace(" ", ""), StringComparison.OrdinalIgnoreCase)))
            {
                FilteredItems.Add(new TransferContactItem
                {
                    DisplayName = $"Dial {term}",
                    Number = term,
                    Subtitle = "Dial directly",
                    Source = TransferContactSource.Directory,
                    Initials = "#"
                });
            }

            foreach (var item in filtered)
                FilteredItems.Add(item);
        }
    }

    private void OnContactSelected(TransferContactItem? contact)
    {
        // A null command parameter is ignored and does not raise ContactTapped.
        if (contact == null) return;
        ContactTapped?.Invoke(this, contact);
    }

    /// <summary>
    /// Sends the picked contact with the chosen transfer mode and closes the picker.
    /// </summary>
    public void ConfirmTransfer(TransferContactItem contact, TransferMode mode)
    {
        _logger.LogInformation("[TransferPicker] ConfirmTransfer: {Number} ({DisplayName}), mode={Mode}",
            contact.Number, contact.DisplayName, mode);
        SendAndClose(contact, mode);
    }

    private void SendAndClose(TransferContactItem contact, TransferMode mode)
    {
        _logger.LogDebug("[TransferPicker] Sending ContactSelectedForTransferMessage and raising CloseRequested");
        // The message is sent before CloseRequested is raised, so recipients registered on the
        // default messenger get the number and mode before the picker is dismissed.
        WeakReferenceMessenger.Default.Send(
            new ContactSelectedForTransferMessage(contact.Number, contact.DisplayName, mode));
        CloseRequested?.Invoke(this, EventArgs.Empty);
    }

    private static string GetInitials(string? name)
    {
        // Null or blank names give "?".
        if (string.IsNullOrWhiteSpace(name)) return "?";
        var parts = name.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
        // A single word gives its first letter, for example "reception" gives "R". Two or more
        // words give the first letters of the first and last words, so "north front desk" gives
        // "ND".
        if (parts.Length < 2) return parts[0][0].ToString().ToUpperInvariant();
        return $"{parts[0][0]}{parts[^1][0]}".ToUpperInvariant();
    }

    /// <summary>
    /// A compiled static pattern shared by all instances. It accepts only the characters listed for
    /// dialable input.
    /// </summary>
    private static readonly Regex _phonePattern = new(@"^[\d+\-\(\)\s#\*]+$", RegexOptions.Compiled);
}
