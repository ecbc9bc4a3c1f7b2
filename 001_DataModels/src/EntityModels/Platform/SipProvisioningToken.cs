namespace DataModels.EntityModels.Platform;

public class SipProvisioningToken
{
    public Guid Id { get; set; }
}
