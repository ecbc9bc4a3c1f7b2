namespace Softphone.Mobile.Core.Controls;

/// <summary>
/// Colour role of a <see cref="StatusChip"/>.
/// </summary>
public enum StatusChipKind
{
    Neutral,
    Success,
    Danger
}
