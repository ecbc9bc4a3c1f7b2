using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using Microsoft.Extensions.Logging;
using Softphone.Shared.Services;
using Softphone.Shared.Services.Interfaces;

namespace Softphone.Desktop.ViewModels;

/// <summary>
/// The desktop transfer picker: the shared address book of the call's phone system, filtered by
/// what is typed. The transfer goes to the picked target, or else to the number typed.
/// </summary>
public partial class TransferPickerViewModel : ObservableObject
{
    private readonly ISharedAddressBookService? _addressBookService;
    private readonly ITokenManager? _tokenManager;
    private readonly ILogger<TransferPickerViewModel>? _logger;
    private List<TransferTarget> _allTargets = new();

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(EffectiveTarget))]
    private string _searchText = string.Empty;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(EffectiveTarget))]
    private TransferTarget? _selectedTarget;

    public ObservableCollection<TransferTarget> Targets { get; } = new();

    public TransferPickerViewModel(
        ISharedAddressBookService? addressBookService = null,
        ITokenManager? tokenManager = null,
        ILogger<TransferPickerViewModel>? logger = null)
    {
        _addressBookService = addressBookService;
        _tokenManager = tokenManager;
        _logger = logger;
    }

    /// <summary>The number the transfer goes to: the picked target's, else the typed text.</summary>
    public string? EffectiveTarget => SelectedTarget?.Number
        ?? (string.IsNullOrWhiteSpace(SearchText) ? null : SearchText.Trim());

    /// <summary>Clears the search and the pick.</summary>
    public void Reset()
    {
        SearchText = string.Empty;
        SelectedTarget = null;
    }

    public void SelectTarget(TransferTarget target)
    {
        SelectedTarget = target;
    }

    /// <summary>
    /// Loads the address book of the phone system the account belongs to (all address books when
    /// that is unknown). A failed load leaves the list empty; typing a number still works.
    /// </summary>
    public async Task InitializeAsync(Guid? accountId)
    {
        var targets = new List<TransferTarget>();
        if (_addressBookService != null)
        {
            try
            {
                Guid? phoneSystemId = null;
                if (accountId.HasValue && _tokenManager != null)
                    phoneSystemId = (await _tokenManager.GetExtensionContextAsync(accountId.Value))?.PhoneSystemId;

                var contacts = phoneSystemId.HasValue
                    ? await _addressBookService.GetContactsForPhoneSystemAsync(phoneSystemId.Value)
                    : await _addressBookService.GetContactsAsync();
                targets.AddRange(contacts
                    .Where(c => !string.IsNullOrWhiteSpace(c.Number))
                    .Select(c => new TransferTarget { DisplayName = c.Name, Number = c.Number })
                    .OrderBy(t => t.DisplayName, StringComparer.OrdinalIgnoreCase));
            }
            catch (Exception ex)
            {
                _logger?.LogWarning(ex, "Could not load transfer targets for account {AccountId}", accountId);
            }
        }
        _allTargets = targets;
        ApplyFilter();
    }

    partial void OnSearchTextChanged(string value)
    {
        // Typing a new search drops a pick that no longer matches it.
        if (SelectedTarget != null && !Matches(SelectedTarget, value))
            SelectedTarget = null;
        ApplyFilter();
    }

    private void ApplyFilter()
    {
        Targets.Clear();
        foreach (var target in _allTargets.Where(t => Matches(t, SearchText)))
            Targets.Add(target);
    }

    private static bool Matches(TransferTarget target, string? term) =>
        string.IsNullOrWhiteSpace(term)
        || target.DisplayName.Contains(term.Trim(), StringComparison.OrdinalIgnoreCase)
        || target.Number.Contains(term.Trim(), StringComparison.OrdinalIgnoreCase);
}
