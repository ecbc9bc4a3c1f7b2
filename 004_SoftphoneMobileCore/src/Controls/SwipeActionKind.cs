namespace Softphone.Mobile.Core.Controls;

/// <summary>
/// Colour role of a <see cref="SwipeActionButton"/>.
/// </summary>
public enum SwipeActionKind
{
    Primary,
    Success,
    Danger
}
