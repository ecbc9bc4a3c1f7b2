/*
 * Runs the add/edit contact form. InitializeAsync builds the save targets: a local-handset entry
 * when the platform can write contacts, then each shared address book sorted by name. It then
 * picks a starting selection, which is the edited entry's directory in edit mode or a default
 * resolved from PendingAccountId otherwise. SaveAsync checks the name, the number and the
 * selection in that order. It then updates the existing shared entry, or adds to the device or the
 * chosen book, broadcasts messenger notifications and navigates back. Until InitializeAsync has
 * run, Targets is empty and saving stops with the no-targets message.
 */
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.Extensions.Logging;
using Softphone.Mobile.Core.Models;
using Softphone.Mobile.Core.Services;
using Softphone.Shared.Models.Messages;
using Softphone.Shared.Services;
using Softphone.Shared.Services.Interfaces;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;

namespace Softphone.Mobile.Core.ViewModels;

/// <summary>
/// Drives the add/edit contact dialog. Presents a target selector (Local device + each
/// phone-system's shared address book) and saves the contact to the selected target.
/// </summary>
public class AddContactViewModel : BaseViewModel
{
    private readonly ISharedAddressBookService _sharedAddressBookService;
    private readonly IPlatformContactService _platformContactService;
    private readonly ITokenManager _tokenManager;
    private readonly LocalizationService _localizationService;

    private AddContactTarget? _selectedTarget;
    private bool _hasTargets;
    private bool _isTargetSelectorVisible;
    private string _name = string.Empty;
    private string _number = string.Empty;
    private string _validationMessage = string.Empty;

    public ObservableCollection<AddContactTarget> Targets { get; } = new();

    public AddContactViewModel(
        ILogger<AddContactViewModel> logger,
        ISharedAddressBookService sharedAddressBookService,
        IPlatformContactService platformContactService,
        ITokenManager tokenManager,
        LocalizationService localizationService)
        : base(logger)
    {
        _sharedAddressBookService = sharedAddressBookService;
        _platformContactService = platformContactService;
        _tokenManager = tokenManager;
        _localizationService = localizationService;

        Title = _localizationService["Contacts_AddContact"];

        SaveCommand = new Command(async () => await SaveAsync());
        CancelCommand = new Command(async () => await CancelAsync());
        // Does nothing while Targets is empty, so the selector never opens with nothing to choose.
        OpenTargetSelectorCommand = new Command(() =>
        {
            if (HasTargets)
            {
                IsTargetSelectorVisible = true;
            }
        });
    }

    /// <summary>Account the contact was added from. Used to resolve a preferred default target.</summary>
    public Guid? PendingAccountId { get; set; }

    /// <summary>When set, edits an existing saved contact instead of creating a new one.</summary>
    public Guid? EditDirectoryId { get; set; }
    public Guid? EditEntryId { get; set; }

    /// <summary>
    /// Both ids are needed; if only one is set, the form behaves as a new-contact add.
    /// </summary>
    public bool IsEditMode => EditEntryId.HasValue && EditDirectoryId.HasValue;

    /// <summary>
    /// In edit mode the update always goes to EditDirectoryId whatever SelectedTarget holds, so
    /// changing the target is switched off.
    /// </summary>
    public bool CanChangeTarget => !IsEditMode;

    public string Name
    {
        get => _name;
        set => SetProperty(ref _name, value);
    }

    public string Number
    {
        get => _number;
        set => SetProperty(ref _number, value);
    }

    public AddContactTarget? SelectedTarget
    {
        get => _selectedTarget;
        set
        {
            // Captured before SetProperty overwrites the field, so the old target can have its
            // IsSelected flag cleared and only the new one stays flagged.
            var previous = _selectedTarget;
            if (SetProperty(ref _selectedTarget, value))
            {
                if (previous != null)
                {
                    previous.IsSelected = false;
                }

                if (value != null)
                {
                    value.IsSelected = true;
                }

                // These computed properties read _selectedTarget, so they are raised by hand after
                // each change.
                OnPropertyChanged(nameof(SelectedTargetTitle));
                OnPropertyChanged(nameof(SelectedTargetSubtitle));
                OnPropertyChanged(nameof(HasSelectedTargetSubtitle));
                OnPropertyChanged(nameof(SelectedTargetIcon));
            }
        }
    }

    /// <summary>
    /// With no selection the header shows the localized "save to" prompt instead of a target name.
    /// </summary>
    public string SelectedTargetTitle =>
        _selectedTarget?.Title ?? _localizationService["Contacts_AddContact_SaveTo"];

    public string? SelectedTargetSubtitle => _selectedTarget?.Subtitle;

    public bool HasSelectedTargetSubtitle => !string.IsNullOrWhiteSpace(_selectedTarget?.Subtitle);

    public string SelectedTargetIcon => _selectedTarget?.IconName ?? "icon_building";

    public bool HasTargets
    {
        get => _hasTargets;
        set => SetProperty(ref _hasTargets, value);
    }

    public bool IsTargetSelectorVisible
    {
        get => _isTargetSelectorVisible;
        set => SetProperty(ref _isTargetSelectorVisible, value);
    }

    public string ValidationMessage
    {
        get => _validationMessage;
        set
        {
            if (SetProperty(ref _validationMessage, value))
            {
                // HasValidationMessage is derived from this field and would otherwise not refresh
                // in the UI.
                OnPropertyChanged(nameof(HasValidationMessage));
            }
        }
    }

    public bool HasValidationMessage => !string.IsNullOrEmpty(_validationMessage);

    public ICommand SaveCommand { get; }
    public ICommand CancelCommand { get; }
    public ICommand OpenTargetSelectorCommand { get; }

    public async Task InitializeAsync()
    {
        // Clearing first means a repeated call rebuilds the list instead of appending duplicates.
        Targets.Clear();

        if (_platformContactService.SupportsContactWrite)
        {
            Targets.Add(new AddContactTarget
            {
                Kind = AddContactTarget.TargetKind.LocalHandset,
                Title = _localizationService["Contacts_Source_LocalHandset"],
            });
        }

        // A failed address-book load is logged and swallowed, and any local target already added
        // remains. For example, if writing is unsupported and the load throws, Targets ends up
        // empty, HasTargets is false and the no-targets message is shown.
        try
        {
            var books = await _sharedAddressBookService.GetAddressBooksAsync();
            // Books are ordered by name after the local entry, so the local handset, when present,
            // stays first.
            foreach (var book in books.OrderBy(b => b.Name))
            {
                Targets.Add(new AddContactTarget
                {
                    Kind = AddContactTarget.TargetKind.SharedAddressBook,
                    DirectoryId = book.DirectoryId,
                    PhoneSystemId = book.PhoneSystemId,
                    Title = book.Name,
                    Subtitle = book.PhoneSystemName,
                });
            }
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "Failed to load address books for add-contact targets");
        }

        HasTargets = Targets.Count > 0;

        if (IsEditMode)
        {
            Title = _localizationService["Contacts_EditContact"];
            // This chooses the shared target whose DirectoryId matches the edited entry, falling
            // back to the first target. The fallback only affects what is displayed, because the
            // update uses EditDirectoryId.
            SelectedTarget = Targets.FirstOrDefault(t =>
                                 t.Kind == AddContactTarget.TargetKind.SharedAddressBook &&
                                 t.DirectoryId == EditDirectoryId)
                             ?? Targets.FirstOrDefault();
            // IsEditMode depends on ids set from outside without notification, so CanChangeTarget
            // is raised here once the mode is known.
            OnPropertyChanged(nameof(CanChangeTarget));
        }
        else
        {
            SelectedTarget = await ResolveDefaultTargetAsync();
        }

        // This runs after selection, so it reports the empty case on top of a null SelectedTarget.
        if (!HasTargets)
        {
            ValidationMessage = _localizationService["Contacts_AddContact_NoTargets"];
        }
    }

    private async Task<AddContactTarget?> ResolveDefaultTargetAsync()
    {
        // Prefer the shared address book that belongs to the account the contact was added from.
        if (PendingAccountId.HasValue)
        {
            try
            {
                // Only a shared book whose PhoneSystemId equals the account's phone system is
                // preferred. A null context, a null PhoneSystemId, no matching book or an
                // exception all fall through to the first target.
                var context = await _tokenManager.GetExtensionContextAsync(PendingAccountId.Value);
                if (context?.PhoneSystemId is { } phoneSystemId)
                {
                    var match = Targets.FirstOrDefault(t =>
                        t.Kind == AddContactTarget.TargetKind.SharedAddressBook &&
                        t.PhoneSystemId == phoneSystemId);
                    if (match != null)
                    {
                        return match;
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.LogWarning(ex, "Failed to resolve default add-contact target for account {AccountId}", PendingAccountId.Value);
            }
        }

        // Otherwise default to the local device when writable; fall back to the first shared book.
        return Targets.FirstOrDefault();
    }

    private async Task SaveAsync()
    {
        // Clearing first stops a message from an earlier attempt lingering on a new one. Only the
        // first failed check below is shown.
        ValidationMessage = string.Empty;

        if (string.IsNullOrWhiteSpace(Name))
        {
            ValidationMessage = _localizationService["Contacts_AddContact_ValidationName"];
            return;
        }

        if (string.IsNullOrWhiteSpace(Number))
        {
            ValidationMessage = _localizationService["Contacts_AddContact_ValidationNumber"];
            return;
        }

        // This also runs in edit mode, where it blocks the update whenever Targets was empty.
        if (SelectedTarget == null)
        {
            ValidationMessage = _localizationService["Contacts_AddContact_NoTargets"];
            return;
        }

        await ExecuteAsync(async () =>
        {
            if (IsEditMode)
            {
                // A null result is treated as failure. Name and number are trimmed before sending.
                var updated = await _sharedAddressBookService.UpdateContactAsync(
                    EditDirectoryId!.Value,
                    EditEntryId!.Value,
                    Name.Trim(),
                    Number.Trim());

                if (updated != null)
                {
                    // Edits reuse ContactAddedMessage, carrying the edited directory id.
                    WeakReferenceMessenger.Default.Send(new ContactAddedMessage
                    {
                        DirectoryId = EditDirectoryId,
                    });

                    // Notify listeners that the address book contacts changed.
                    WeakReferenceMessenger.Default.Send(new DirectoryContactsChangedMessage());

                    await Shell.Current.DisplayAlertAsync(
                        _localizationService["Contacts_EditContact"],
                        _localizationService["Contacts_AddContact_Saved"],
                        "OK");
                    await Shell.Current.GoToAsync("..");
                }
                else
                {
                    ValidationMessage = _localizationService["Contacts_AddContact_Failed"];
                }

                return;
            }

            bool saved;

            // Local targets report success as a bool, while shared adds count any non-null result
            // as saved.
            if (SelectedTarget.Kind == AddContactTarget.TargetKind.LocalHandset)
            {
                saved = await _platformContactService.AddContactAsync(Name.Trim(), Number.Trim());
            }
            else
            {
                var result = await _sharedAddressBookService.AddContactAsync(
                    SelectedTarget.DirectoryId!.Value,
                    Name.Trim(),
                    Number.Trim());
                saved = result != null;
            }

            if (saved)
            {
                var isSharedTarget = SelectedTarget.Kind == AddContactTarget.TargetKind.SharedAddressBook;

                // Local adds send a null DirectoryId, and only shared adds also send
                // DirectoryContactsChangedMessage.
                WeakReferenceMessenger.Default.Send(new ContactAddedMessage
                {
                    DirectoryId = isSharedTarget ? SelectedTarget.DirectoryId : null,
                });

                // Only a shared-address-book add changes the address book contacts.
                if (isSharedTarget)
                {
                    WeakReferenceMessenger.Default.Send(new DirectoryContactsChangedMessage());
                }

                // The confirmation is awaited before navigating back. On failure the page stays
                // open with the failure message.
                await Shell.Current.DisplayAlertAsync(
                    _localizationService["Contacts_AddContact"],
                    _localizationService["Contacts_AddContact_Saved"],
                    "OK");
                await Shell.Current.GoToAsync("..");
            }
            else
            {
                ValidationMessage = _localizationService["Contacts_AddContact_Failed"];
            }
        }, "Saving contact", true);
    }

    private async Task CancelAsync()
    {
        // Leaves without saving or resetting the entered fields.
        await Shell.Current.GoToAsync("..");
    }
}
