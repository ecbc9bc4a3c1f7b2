using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using DataModels.ApiModels.SoftPhone;
using Microsoft.Extensions.Logging;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using Softphone.Shared.Models;
using Softphone.Shared.Models.Messages;
using Softphone.Shared.Services;
using Softphone.Shared.Services.Interfaces;

namespace Softphone.Shared.ViewModels;

public partial class CallHistoryViewModel : ObservableObject
{
    /// <summary>
    /// Optional host-provided translation hook. When set, this is used by
    /// <see cref="GetLocalizedString"/> to resolve localized strings without
    /// the ViewModel needing a compile-time reference to the Mobile project
    /// (whose resource class <c>Softphone.Mobile.Resources.Strings.AppStrings</c>
    /// is a host-specific MAUI build artefact generated per host from its own
    /// <c>.resx</c> files). When unset, the ViewModel falls back to a runtime
    /// reflection lookup that searches for an assembly beginning with
    /// <c>Softphone.Mobile</c>.
    /// </summary>
    public static Func<string, string?>? LocalizationProvider { get; set; }

    private readonly ICallStateService _callStateService;
    private readonly ISipAccountService _sipAccountService;
    private readonly SipService _sipService;
    private readonly IContactNameResolver? _nameResolver;
    private readonly ILogger<CallHistoryViewModel>? _logger;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(SelectedAccountDisplayName))]
    private SipAccount? _selectedAccount;

    public string SelectedAccountDisplayName => SelectedAccount?.AccountName ?? GetLocalizedString("Dial_AllAccounts");

    [ObservableProperty]
    private string _searchText = string.Empty;
    private Timer? _searchDebounceTimer;
    private readonly int _searchDebounceMilliseconds = 300; // Debounce delay for search

    [ObservableProperty]
    private bool _isRefreshing;

    [ObservableProperty]
    private bool _hasCallHistory;

    [ObservableProperty]
    private string _emptyStateMessage = "No call history";

    [ObservableProperty]
    private FilterOption _selectedFilterOption;

    [ObservableProperty]
    private bool _isAccountSelectorVisible;

    public ObservableCollection<CallHistoryGroup> CallRecordGroups { get; } = new();
    public ObservableCollection<SipAccount> Accounts { get; } = new();
    public ObservableCollection<FilterOption> FilterOptions { get; } = new();

    // Flag to control animation behavior
    private bool _isInitialLoad = true;

    // When true, suppress automatic reload on SelectedAccountChanged (used when changing account programmatically)
    private bool _suppressAccountChangedLoad = false;

    
    public CallHistoryViewModel(
        ICallStateService callStateService,
        ISipAccountService sipAccountService,
        SipService sipService,
        IContactNameResolver? nameResolver = null,
        ILogger<CallHistoryViewModel>? logger = null)
    {
        _callStateService = callStateService ?? throw new ArgumentNullException(nameof(callStateService));
        _sipAccountService = sipAccountService ?? throw new ArgumentNullException(nameof(sipAccountService));
        _sipService = sipService ?? throw new ArgumentNullException(nameof(sipService));
        _nameResolver = nameResolver;
        _logger = logger;

        // Initialize filter options
        FilterOptions.Add(new FilterOption { Name = "All Calls", Value = null, IsMissedFilter = false });
        // "Missed" has no direction, so it covers missed calls both ways; IsMissedFilter is what
        // selects it.
        FilterOptions.Add(new FilterOption { Name = "Missed", Value = null, IsMissedFilter = true });
        FilterOptions.Add(new FilterOption { Name = "Incoming", Value = CallDirection.Inbound, IsMissedFilter = false });
        FilterOptions.Add(new FilterOption { Name = "Outgoing", Value = CallDirection.Outbound, IsMissedFilter = false });
        // Index 0 is "All Calls", so no category filter applies by default. The backing field is
        // set directly so no reload fires during construction.
        _selectedFilterOption = FilterOptions[0];
        
        // Subscribe to call record added event for real-time updates
        _callStateService.CallRecordAdded += OnCallRecordAdded;
        
        // Reload on directory edits so resolved names update without restart
        WeakReferenceMessenger.Default.Register<DirectoryContactsChangedMessage>(this, (_, _) => OnDirectoryContactsChanged());
    }
    /// <summary>
    /// Handles events when new records are added - OPTIMIZED to use targeted insert instead of full reload
    /// </summary>
    private void OnCallRecordAdded(object? sender, CallRecordAddedEventArgs e)
    {
        _logger?.LogDebug("[CALL-HISTORY-VM] New call record added, RecordId: {RecordId}", e.Record.Id);
        
        // On UI thread, insert record into appropriate group
        MainThread.BeginInvokeOnMainThread(async () =>
        {
            try
            {
                // OPTIMIZED: Insert directly into the appropriate group if possible
                if (TryInsertRecordInPlace(e.Record))
                {
                    return; // Successfully inserted in place, no full reload needed
                }
                
                // Fallback: If record doesn't fit current filters or it's a multi-group record, do full reload
                await LoadCallHistoryAsync();
            }
            catch (Exception ex)
            {
                _logger?.LogError(ex, "[CALL-HISTORY-VM] Error handling new record");
            }
        });
    }
    private void OnDirectoryContactsChanged()
    {
        _ = Task.Run(async () =>
        {
            try
            {
                // The resolver cache is cleared before the reload so the new load reads the edited
                // directory.
                _nameResolver?.Invalidate();
                await LoadCallHistoryAsync();
            }
            catch (Exception ex)
            {
                _logger?.LogError(ex, "[CALL-HISTORY-VM] Error refreshing after directory contact change");
            }
        });
    }

    /// <summary>
    /// OPTIMIZED: Attempts to insert a single record in the appropriate group instead of full reload
    /// This prevents the "delete all then re-add" pattern that makes the UI blink
    /// </summary>
    private bool TryInsertRecordInPlace(CallRecord record)
    {
        // Check if record fits current filters
        if (SelectedAccount != null && record.AccountId != SelectedAccount.Id)
        {
            return true; // Filtered out, no action needed
        }
        
        if (SelectedFilterOption.IsMissedFilter && !record.IsMissed)
        {
            return true; // Filtered out, no action needed
        }
        
        if (SelectedFilterOption.Value.HasValue && record.Direction != SelectedFilterOption.Value.Value)
        {
            return true; // Filtered out, no action needed
        }
        
        if (!string.IsNullOrWhiteSpace(SearchText) && !MatchesSearch(record, SearchText))
        {
            return true; // Filtered out by search, no action needed
        }
        
        // Check if record already exists in any group
        if (CallRecordGroups.SelectMany(g => g).Any(item => item.CallRecord.Id == record.Id))
        {
            return false; // Record already exists, need full reload to handle duplicates properly
        }
        
        // Only records from today can be placed at the top without regrouping
        if (record.StartTime.Date != DateTime.Today)
        {
            return false;
        }

        var newItem = new CallHistoryItemViewModel(record);
        // A Today group, when present, is always the first group, so a new one goes in at index 0
        // and the newest call goes at the top of it.
        var todayGroup = CallRecordGroups.FirstOrDefault(g => g.DateGrouping == "Today");
        if (todayGroup == null)
        {
            todayGroup = new CallHistoryGroup("Today");
            CallRecordGroups.Insert(0, todayGroup);
        }

        todayGroup.Insert(0, newItem);
        HasCallHistory = true;
        return true;
    }

    /// <summary>
    /// Checks if a call record matches the current search text
    /// </summary>
    private static bool MatchesSearch(CallRecord record, string search)
    {
        var searchLower = search.ToLowerInvariant();
        // Name matching ignores case, but numbers must contain the search text exactly as typed.
        return record.GetContactDisplayName().ToLower().Contains(searchLower) ||
               record.GetContactNumber().Contains(search) ||
               record.FromNumber.Contains(search) ||
               record.ToNumber.Contains(search);
    }

    private static string GetGroupKey(DateTime recordDate, DateTime today)
    {
        var yesterday = today.AddDays(-1);
        // DayOfWeek counts from Sunday = 0, so the week starts on Sunday. For example, on
        // Wednesday 12th it goes back 3 days to Sunday 9th. On a Sunday, thisWeekStart equals
        // today.
        var thisWeekStart = today.AddDays(-(int)today.DayOfWeek);
        var thisMonthStart = new DateTime(today.Year, today.Month, 1);

        // The checks run from narrowest to widest, so Today and Yesterday win over This Week and
        // This Month. Early in a week or month, a date can also fall in an earlier bucket.
        if (recordDate == today)
            return "Today";
        if (recordDate == yesterday)
            return "Yesterday";
        if (recordDate >= thisWeekStart)
            return "This Week";
        if (recordDate >= thisMonthStart)
            return "This Month";

        // Show month name for older records in current year, month+year for others
        if (recordDate.Year == today.Year)
            return recordDate.ToString("MMMM");
        return recordDate.ToString("MMMM yyyy");
    }

    public async Task LoadAccountsAsync()
    {
        try
        {
            var accounts = await _sipAccountService.GetAccountsAsync();
            // Only show accounts relevant to the current device
            Accounts.Clear();
            foreach (var a in accounts.Where(a => a.IsEnabled))
                Accounts.Add(a);

            // Default to "All Accounts" display when entering CallHistoryPage
            _suppressAccountChangedLoad = true;
            SelectedAccount = null; // Null = "All Accounts", displayed via SelectedAccountDisplayName
            _suppressAccountChangedLoad = false;
        }
        catch (Exception ex)
        {
            _logger?.LogError(ex, "Error loading accounts");
        }
    }

    // Refreshes the call history from the repository and updates UI collections
    // Respects current filters (account, category, search)
    public async Task LoadCallHistoryAsync()
    {
        try
        {
            _logger?.LogDebug("[CALL-HISTORY-VM] Loading call history - SelectedAccount: {Account}, Filter: {Filter}",
                SelectedAccount?.AccountName ?? "All", SelectedFilterOption.Name);

            // Fetch once for the items currently displayed. The filter options operate on
            // combined categories (e.g. Missed = missed Inbound + missed Outbound; Incoming =
            // answered + missed Inbound), which a single SQL direction filter cannot capture
            // without dropping missed rows — so all filtering/counting is done client-side.
            List<CallRecord> records;
            if (SelectedAccount == null)
            {
                // "All Accounts" selected - show history for all accounts
                records = await _callStateService.GetCallHistoryAsync(100);
                _logger?.LogDebug("[CALL-HISTORY-VM] Fetched {Count} records for all accounts", records.Count);
            }
            else
            {
                // Specific account selected - show only that account's history
                records = await _callStateService.GetCallHistoryForAccountAsync(SelectedAccount.Id, 100);
                _logger?.LogDebug("[CALL-HISTORY-VM] Fetched {Count} records for account {AccountId}",
                    records.Count, SelectedAccount.Id);
            }

            // Overlay the LOCAL address book name onto the contact side of each record when
            // the existing name is empty or just the raw number. No-op for numbers not in
            // the directory.
            await ApplyLocalNameResolutionAsync(records);

            // Apply search text filter if present
            if (!string.IsNullOrWhiteSpace(SearchText))
            {
                // This search must match the rules in MatchesSearch, or live inserts and reloads
                // would disagree about which records are shown.
                var searchLower = SearchText.ToLower();
                records = records.Where(r =>
                    r.GetContactDisplayName().ToLower().Contains(searchLower) ||
                    r.GetContactNumber().Contains(SearchText) ||
                    r.FromNumber.Contains(SearchText) ||
                    r.ToNumber.Contains(SearchText)).ToList();
            }

            // Apply category filter (client-side, on combined categories)
            if (SelectedFilterOption.IsMissedFilter)
            {
                // Missed = every missed leg (missed Inbound and missed Outbound)
                records = records.Where(r => r.IsMissed).ToList();
            }
            else if (SelectedFilterOption.Value.HasValue)
            {
                var direction = SelectedFilterOption.Value.Value;
                records = records.Where(r => r.Direction == direction).ToList();
            }

            // Group by date
            var today = DateTime.Today;

            var groupedRecords = new Dictionary<string, List<CallHistoryItemViewModel>>();

            // Records are sorted newest first before grouping, so every list in the dictionary is
            // already in descending StartTime order. The in-place insert logic relies on that
            // order.
            foreach (var r in records.OrderByDescending(r => r.StartTime))
            {
                var key = GetGroupKey(r.StartTime.Date, today);

                if (!groupedRecords.ContainsKey(key))
                    groupedRecords[key] = new List<CallHistoryItemViewModel>();

                groupedRecords[key].Add(new CallHistoryItemViewModel(r));
            }

            // Update UI collections
            MainThread.BeginInvokeOnMainThread(() =>
            {
                // The four relative buckets always come first in this fixed order. Month-name keys
                // follow in the order they were first met, which is newest first.
                var orderedGroups = new List<string> { "Today", "Yesterday", "This Week", "This Month" }
                    .Where(g => groupedRecords.ContainsKey(g))
                    .Concat(groupedRecords.Keys.Except(new[] { "Today", "Yesterday", "This Week", "This Month" }))
                    .ToList();

                // A full rebuild happens on the first load, or when the view is empty. Every later
                // load goes through the incremental path so the list does not blink.
                if (_isInitialLoad || CallRecordGroups.Count == 0)
                {
                    // Initial load or first time - replace everything silently
                    CallRecordGroups.Clear();
                    foreach (var groupKey in orderedGroups)
                    {
                        var group = new CallHistoryGroup(groupKey);
                        foreach (var item in groupedRecords[groupKey])
                        {
                            group.Add(item);
                        }
                        CallRecordGroups.Add(group);
                    }
                    _isInitialLoad = false;
                }
                else
                {
                    // Subsequent updates - use smart update to avoid full refresh
                    SmartUpdateCallRecordGroups(orderedGroups, groupedRecords);
                }

                // Update visibility flags
                HasCallHistory = CallRecordGroups.Any();
                EmptyStateMessage = GetEmptyStateMessage();

                // Debug output
                var totalRecords = CallRecordGroups.Sum(g => g.Count);
                _logger?.LogDebug("[CALL-HISTORY-VM] UI updated - {GroupCount} groups, {TotalItems} total items, HasCallHistory: {HasHistory}", 
                    CallRecordGroups.Count, totalRecords, HasCallHistory);
            });
        }
        catch (Exception ex)
        {
            _logger?.LogError(ex, "Error loading call history");
        }
    }

    /// <summary>
    /// Batch-resolves the local address book for every distinct number in the loaded
    /// records and overlays the stored name onto the contact side (From for inbound,
    /// To otherwise) when the existing name is empty or just the raw number. Numbers
    /// not in the directory keep their existing resolved name.
    /// </summary>
    private async Task ApplyLocalNameResolutionAsync(List<CallRecord> records)
    {
        if (_nameResolver is null || records.Count == 0)
            return;

        try
        {
            // The map is keyed by normalized numbers, so each lookup below normalizes the record's
            // number first.
            var map = await _nameResolver.GetNumberNameMapAsync();
            if (map.Count == 0)
                return;

            foreach (var record in records)
            {
                var number = record.GetContactNumber();
                if (string.IsNullOrWhiteSpace(number))
                    continue;

                // Only override when the existing name is empty or just the raw number,
                // so supplemented server-resolved names are never clobbered.
                var existing = record.GetContactDisplayName();
                // A name that is blank or equal to the number counts as unresolved. Any other name
                // is left as it is.
                if (!string.IsNullOrWhiteSpace(existing) && existing != number)
                    continue;

                if (!map.TryGetValue(_nameResolver.NormalizeNumber(number), out var name))
                    continue;

                // The contact side is From for inbound calls and To for any other direction,
                // matching GetContactNumber's use elsewhere.
                if (record.Direction == CallDirection.Inbound)
                    record.FromName = name;
                else
                    record.ToName = name;
            }
        }
        catch (Exception ex)
        {
            // A failure here only loses the address-book names; the history still loads with the
            // names it already had.
            _logger?.LogWarning(ex, "[CALL-HISTORY-VM] Local name resolution failed");
        }
    }

    [RelayCommand]
    private async Task Refresh()
    {
        try
        {
            await LoadCallHistoryAsync();
        }
        finally
        {
            // The spinner is reset even if loading throws, so pull-to-refresh never stays stuck.
            IsRefreshing = false;
        }
    }

    [RelayCommand]
    private async Task ViewCallDetail(CallRecord record)
    {
        try
        {
            _logger?.LogDebug(
                "[CALL-HISTORY-VM] Navigating to call detail for record {RecordId}, SystemCallId: {SystemCallId}",
                record.Id, record.SystemCallId?.ToString() ?? "null");

            // Add SystemCallId as additional query parameter if available
            var systemCallIdParam = record.SystemCallId.HasValue
                ? $"&systemCallId={record.SystemCallId.Value}"
                : "";

            await Shell.Current.GoToAsync($"CallHistoryDetail?recordId={record.Id}{systemCallIdParam}");
            _logger?.LogDebug("[CALL-HISTORY-VM] Navigated to call detail page");
        }
        catch (Exception ex)
        {
            _logger?.LogError(ex, "[CALL-HISTORY-VM] Error navigating to call detail page");
        }
    }

    [RelayCommand]
    private async Task CallBack(CallRecord record)
    {
        try
        {
            string numberToCall;

            // If this was an incoming call, call back the original caller
            // If this was an outgoing call, call the same number again
            numberToCall = record.Direction == CallDirection.Inbound
                ? record.FromNumber   // Call back the caller
                : record.ToNumber;    // Call the same number again

            _logger?.LogInformation("Navigating to dial page for redial to {Number} using account {AccountId}", numberToCall, record.AccountId);

            // Use GoToAsync with query parameters for proper navigation
            // IMPORTANT: EscapeDataString to handle characters like '+' which should not be interpreted as space
            var encodedNumber = Uri.EscapeDataString(numberToCall);
            var encodedAccountId = Uri.EscapeDataString(record.AccountId.ToString());
            // The nonce is a new value on every tap, so two redials of the same number with the
            // same account never produce identical routes.
            await Shell.Current.GoToAsync($"//main/dial?number={encodedNumber}&accountId={encodedAccountId}&autodial=true&nonce={Guid.NewGuid():N}");

            _logger?.LogInformation("Navigated to dial page for redial to {Number}", numberToCall);
        }
        catch (Exception ex)
        {
            _logger?.LogError(ex, "Error navigating to dial page for redial {Number}", record.GetContactNumber());
        }
    }

    /// <summary>
    /// Navigates to the Add Contact page with the call's number (and known name) pre-filled,
    /// so the user can review and save the contact.
    /// </summary>
    [RelayCommand]
    private async Task AddToAddressBook(CallHistoryItemViewModel? item)
    {
        if (item is null)
            return;

        try
        {
            var number = item.PhoneNumber;
            if (string.IsNullOrWhiteSpace(number))
                return;

            var route = $"add-contact?number={Uri.EscapeDataString(number)}";
            // The name is only passed when it is a real name and not just the number repeated.
            if (!string.IsNullOrWhiteSpace(item.ContactName) && item.ContactName != number)
                route += $"&name={Uri.EscapeDataString(item.ContactName)}";
            // Thread the originating call's account so the new local contact goes to the
            // profile of the account whose call history it came from.
            if (item.CallRecord != null && item.CallRecord.AccountId != Guid.Empty)
                route += $"&accountId={Uri.EscapeDataString(item.CallRecord.AccountId.ToString())}";

            await Shell.Current.GoToAsync(route);
        }
        catch (Exception ex)
        {
            _logger?.LogError(ex, "Error navigating to add-contact from call history");
        }
    }

    [RelayCommand]
    private async Task DeleteRecord(CallHistoryItemViewModel item)
    {
        try
        {
            if (item?.CallRecord == null)
            {
                _logger?.LogWarning("DeleteRecord called with null item or record");
                return;
            }

            var record = item.CallRecord;
            _logger?.LogInformation("Deleting call record {RecordId}", record.Id);

            var success = await _callStateService.DeleteCallRecordAsync(record.Id);
            // The item is removed from the UI only after storage confirms the delete. A failed
            // delete leaves the list unchanged.
            if (success)
            {
                _logger?.LogInformation("Successfully deleted call record {RecordId}", record.Id);

                // Smoothly remove item from existing UI without full reload
                MainThread.BeginInvokeOnMainThread(() =>
                {
                    // Find the group containing this item
                    var group = CallRecordGroups.FirstOrDefault(g => g.Contains(item));
                    if (group != null)
                    {
                        group.Remove(item);

                        // Remove empty group entirely
                        if (!group.Any())
                        {
                            CallRecordGroups.Remove(group);
                        }

                        // Update visibility flags
                        HasCallHistory = CallRecordGroups.Any();
                        EmptyStateMessage = GetEmptyStateMessage();

                        _logger?.LogInformation("Item removed from UI smoothly");
                    }
                });
            }
            else
            {
                _logger?.LogWarning("Failed to delete call record {RecordId}", record.Id);
            }
        }
        catch (Exception ex)
        {
            _logger?.LogError(ex, "Error deleting call record");
        }
    }

    [RelayCommand]
    private async Task ClearAllHistory()
    {
        try
        {
            bool success;

            // The clear follows the current account scope: "All Accounts" wipes everything, a
            // chosen account wipes only its own records.
            if (SelectedAccount == null)
            {
                // "All Accounts" selected - clear all history
                success = await _callStateService.ClearCallHistoryAsync();
            }
            else
            {
                // Specific account selected - clear only that account's history
                success = await _callStateService.ClearCallHistoryForAccountAsync(SelectedAccount.Id);
            }

            if (success)
            {
                // The list is reloaded only on success; after a failed clear the list stays as it
                // was.
                await LoadCallHistoryAsync();
            }
        }
        catch (Exception ex)
        {
            _logger?.LogError(ex, "Error clearing call history");
        }
    }

    [RelayCommand]
    private async Task Search()
    {
        await LoadCallHistoryAsync();
    }

    [RelayCommand]
    private void SelectFilter(FilterOption option)
    {
        // Setting the property triggers OnSelectedFilterOptionChanged, which performs the reload.
        SelectedFilterOption = option;
    }

    [RelayCommand]
    private void ShowAccountSelector()
    {
        // The selector is never opened when there are no enabled accounts to choose from.
        if (Accounts.Count > 0)
        {
            IsAccountSelectorVisible = true;
        }
    }

    partial void OnSelectedAccountChanged(SipAccount? value)
    {
        // This skips the reload only while LoadAccountsAsync sets the account programmatically.
        if (_suppressAccountChangedLoad) return;

        // Fire-and-forget: reload immediately when account changes
        _ = Task.Run(async () => await LoadCallHistoryAsync());
    }

    partial void OnSearchTextChanged(string value)
    {
        // Each keystroke drops the pending timer and starts a new one-shot 300 ms timer. Only a
        // pause in typing triggers a load. Disposing does not stop a callback that has already
        // started.
        _searchDebounceTimer?.Dispose();
        _searchDebounceTimer = new Timer(async _ =>
        {
            try
            {
                await LoadCallHistoryAsync();
            }
            catch (Exception ex)
            {
                _logger?.LogError(ex, "Error during debounced search");
            }
        }, null, _searchDebounceMilliseconds, Timeout.Infinite);
    }

    partial void OnSelectedFilterOptionChanged(FilterOption value)
    {
        _ = Task.Run(async () => await LoadCallHistoryAsync());
    }

    private string GetEmptyStateMessage()
    {
        // The search message takes priority over the filter messages, since the search is what the
        // user typed most recently.
        if (!string.IsNullOrEmpty(SearchText))
            return $"No results for '{SearchText}'";

        if (SelectedFilterOption.IsMissedFilter)
            return "No missed calls";

        if (SelectedFilterOption.Value == CallDirection.Inbound)
            return "No incoming calls";

        if (SelectedFilterOption.Value == CallDirection.Outbound)
            return "No outgoing calls";

        return "No call history";
    }
    /// <summary>
    /// Optimized update of CallRecordGroups that updates groups incrementally without triggering full refresh
    /// </summary>
    private void SmartUpdateCallRecordGroups(List<string> orderedGroups, Dictionary<string, List<CallHistoryItemViewModel>> groupedRecords)
    {
        // Remove groups that no longer exist
        for (int i = CallRecordGroups.Count - 1; i >= 0; i--)
        {
            if (!orderedGroups.Contains(CallRecordGroups[i].DateGrouping))
            {
                CallRecordGroups.RemoveAt(i);
            }
        }

        // Update or add groups
        for (int targetIndex = 0; targetIndex < orderedGroups.Count; targetIndex++)
        {
            var groupKey = orderedGroups[targetIndex];
            var newRecords = groupedRecords[groupKey];

            // Find existing group
            var existingGroup = CallRecordGroups.FirstOrDefault(g => g.DateGrouping == groupKey);

            if (existingGroup != null)
            {
                // Update existing group incrementally instead of replacing entire group
                var newRecordIds = new HashSet<Guid>(newRecords.Select(r => r.CallRecord.Id));

                // Remove records that are no longer present
                for (int i = existingGroup.Count - 1; i >= 0; i--)
                {
                    if (!newRecordIds.Contains(existingGroup[i].CallRecord.Id))
                    {
                        existingGroup.RemoveAt(i);
                    }
                }

                // Add new records after the list is reverse-sorted (chronologically correct ordering)
                var reversedExistingGroupRecords = new HashSet<Guid>(existingGroup.Select(r => r.CallRecord.Id));
                foreach (var newRecord in newRecords)
                {
                    if (!reversedExistingGroupRecords.Contains(newRecord.CallRecord.Id))
                    {
                        // Find correct position to insert (chronologically)
                        int insertIndex = 0;
                        // This finds the first item older than the new record; if none is older,
                        // the record goes at the end. For example, with times 10:05, 09:40, 09:00,
                        // a 09:50 record goes in at index 1.
                        for (int i = 0; i < existingGroup.Count; i++)
                        {
                            if (newRecord.CallRecord.StartTime > existingGroup[i].CallRecord.StartTime)
                            {
                                insertIndex = i;
                                break;
                            }
                            insertIndex = i + 1;
                        }
                        existingGroup.Insert(insertIndex, newRecord);
                        reversedExistingGroupRecords.Add(newRecord.CallRecord.Id);
                    }
                }

                // Move group to correct position if needed
                int currentIndex = CallRecordGroups.IndexOf(existingGroup);
                // Groups before targetIndex were already placed in earlier iterations, so moving
                // this one to targetIndex keeps the final order equal to orderedGroups.
                if (currentIndex != targetIndex && currentIndex >= 0 && targetIndex < CallRecordGroups.Count)
                {
                    CallRecordGroups.Move(currentIndex, targetIndex);
                }
            }
            else
            {
                // Create new group and insert at correct position
                var newGroup = new CallHistoryGroup(groupKey);
                foreach (var record in newRecords)
                {
                    newGroup.Add(record);
                }

                if (targetIndex < CallRecordGroups.Count)
                {
                    CallRecordGroups.Insert(targetIndex, newGroup);
                }
                else
                {
                    CallRecordGroups.Add(newGroup);
                }
            }
        }
    }
    /// <summary>
    /// Gets a localized string. If <see cref="LocalizationProvider"/> is set, uses it
    /// (host-supplied translation hook). Otherwise falls back to reflection-based
    /// lookup against any loaded assembly whose name starts with <c>Softphone.Mobile</c>,
    /// checking the executing assembly's resource manager. Returns the key if no
    /// provider matches or the key is missing.
    /// </summary>
    private static string GetLocalizedString(string key)
    {
        if (LocalizationProvider != null)
        {
            try
            {
                // A throwing or null-returning provider falls back to the key itself, so a label
                // is never blank and never throws.
                return LocalizationProvider(key) ?? key;
            }
            catch
            {
                return key;
            }
        }

        try
        {
            // Try explicit Softphone.Mobile first; fall back to any Softphone.Mobile* assembly name
            System.Reflection.Assembly? stringsAssembly = null;

            // Assemblies are tried in this order: the entry assembly if it has the
            // Softphone.Mobile prefix, then an explicit load by name, then any loaded assembly
            // with that prefix.
            var entry = System.Reflection.Assembly.GetEntryAssembly();
            if (entry != null && (entry.GetName().Name ?? "").StartsWith("Softphone.Mobile"))
                stringsAssembly = entry;

            if (stringsAssembly == null)
            {
                try
                {
                    stringsAssembly = System.Reflection.Assembly.Load("Softphone.Mobile");
                }
                catch { }
            }

            if (stringsAssembly == null)
            {
                stringsAssembly = AppDomain.CurrentDomain.GetAssemblies()
                    .FirstOrDefault(a => a.GetName().Name?.StartsWith("Softphone.Mobile") == true);
            }

            if (stringsAssembly == null)
                return key;

            // The resource base name is built from the name of the assembly that was found, so any
            // Softphone.Mobile* host resolves its own AppStrings.
            var baseName = stringsAssembly.GetName().Name + ".Resources.Strings.AppStrings";
            var rm = new System.Resources.ResourceManager(baseName, stringsAssembly);
            return rm.GetString(key, System.Globalization.CultureInfo.CurrentUICulture) ?? key;
        }
        catch
        {
            return key;
        }
    }
}
