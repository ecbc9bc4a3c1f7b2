namespace DataModels.EntityModels.Platform;

public class InboundNumber
{
    public Guid Id { get; set; }
}
