/*
 * Entity row for one lease issued under a licence, with its time and a counter; the licence key is
 * required and the instance key nullable.
 */
namespace DataModels.EntityModels.NetworkAppliances;

/// <summary>
/// A licence lease issued to an appliance.
/// </summary>
public class NetworkApplianceLeaseIssuance
{
    public Guid Id { get; set; }
    public virtual NetworkApplianceLicence? NetworkApplianceLicence { get; set; }
    public virtual NetworkApplianceInstance? NetworkApplianceInstance { get; set; }
    public Guid? NetworkApplianceInstanceId { get; set; }
    public DateTime IssuedAtUtc { get; set; }
    public long Counter { get; set; }
    public Guid NetworkApplianceLicenceId { get; set; }
}
