namespace DataModels.EntityModels.Platform;

public class PasskeyCredential
{
    public Guid Id { get; set; }
    public virtual ApplicationUser? User { get; set; }
    public string UserId { get; set; } = string.Empty;
}
