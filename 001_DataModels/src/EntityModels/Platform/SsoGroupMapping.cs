namespace DataModels.EntityModels.Platform;

public class SsoGroupMapping
{
    public Guid Id { get; set; }
}
