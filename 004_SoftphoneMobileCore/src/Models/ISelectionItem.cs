namespace Softphone.Mobile.Core.Models;

/// <summary>
/// A row of the <see cref="Softphone.Mobile.Core.Controls.SelectionSheet"/>: a title, an optional
/// subtitle, a leading icon and a check when selected.
/// </summary>
public interface ISelectionItem
{
    string Title { get; }
    string? Subtitle { get; }
    string IconName { get; }
    bool IsSelected { get; }
}
