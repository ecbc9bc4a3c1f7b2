namespace DataModels.EntityModels.Platform;

/// <summary>
/// A user's passkey.
/// </summary>
public class PasskeyCredential
{
    public Guid Id { get; set; }
    public virtual ApplicationUser? User { get; set; }
    public string UserId { get; set; } = string.Empty;
}
