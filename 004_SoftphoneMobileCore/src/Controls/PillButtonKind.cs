namespace Softphone.Mobile.Core.Controls;

/// <summary>
/// Colour role of a <see cref="PillButton"/>.
/// </summary>
public enum PillButtonKind
{
    Primary,
    Secondary,
    Success,
    Danger
}
