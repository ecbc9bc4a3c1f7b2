using CommunityToolkit.Mvvm.ComponentModel;

namespace Softphone.Mobile.Core.Models;

/// <summary>
/// A place a new contact can be saved to: the handset's own address book or one shared address
/// book of a phone system. Shown as a row of the save-to sheet.
/// </summary>
public class AddContactTarget : ObservableObject, ISelectionItem
{
    public enum TargetKind
    {
        LocalHandset,
        SharedAddressBook
    }

    private bool _isSelected;

    public TargetKind Kind { get; init; }

    /// <summary>
    /// Set only for a shared address book.
    /// </summary>
    public Guid? DirectoryId { get; init; }

    public Guid? PhoneSystemId { get; init; }

    public string Title { get; init; } = string.Empty;

    public string? Subtitle { get; init; }

    public string IconName => Kind == TargetKind.LocalHandset ? "icon_phone" : "icon_building";

    public bool IsSelected
    {
        get => _isSelected;
        set => SetProperty(ref _isSelected, value);
    }
}
