namespace Softphone.Mobile.Core.Controls;

/// <summary>
/// Diameter of an <see cref="Avatar"/>: 32, 44 or 64.
/// </summary>
public enum AvatarSize
{
    Small,
    Medium,
    Large
}
