namespace DataModels.EntityModels.Platform;

/// <summary>
/// One-time token that provisions a SIP account.
/// </summary>
public class SipProvisioningToken
{
    public Guid Id { get; set; }
}
