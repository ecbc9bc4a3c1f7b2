namespace DataModels.EntityModels.Platform;

/// <summary>
/// A user's refresh token.
/// </summary>
public class RefreshToken
{
    public Guid Id { get; set; }
    public virtual ApplicationUser? User { get; set; }
    public string? UserId { get; set; }
}
