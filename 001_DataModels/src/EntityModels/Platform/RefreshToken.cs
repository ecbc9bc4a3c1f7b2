namespace DataModels.EntityModels.Platform;

public class RefreshToken
{
    public Guid Id { get; set; }
    public virtual ApplicationUser? User { get; set; }
    public string? UserId { get; set; }
}
