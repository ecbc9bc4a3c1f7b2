namespace Softphone.Shared.Models;

/// <summary>The portal user signed in through OAuth.</summary>
public class SignedInUser
{
    public string? Email { get; set; }
    public string? Name { get; set; }
}
