/*
 * Entity row for an appliance instance under one licence, with a status, current fingerprint,
 * client certificate thumbprint, and its fingerprint changes and lease issuances.
 */
using DataModels.Enums;
namespace DataModels.EntityModels.NetworkAppliances;

/// <summary>
/// A running network appliance.
/// </summary>
public class NetworkApplianceInstance
{
    public Guid Id { get; set; }
    public virtual NetworkApplianceLicence? NetworkApplianceLicence { get; set; }
    public Guid NetworkApplianceLicenceId { get; set; }
    public NetworkApplianceInstanceStatus Status { get; set; }
    public string FingerprintCurrent { get; set; } = string.Empty;
    public string ClientCertThumbprint { get; set; } = string.Empty;
    /// <summary>
    /// Both collections start empty, so they can be added to before any rows load.
    /// </summary>
    public virtual ICollection<NetworkApplianceFingerprintChange> FingerprintChanges { get; set; } = new List<NetworkApplianceFingerprintChange>();
    public virtual ICollection<NetworkApplianceLeaseIssuance> LeaseIssuances { get; set; } = new List<NetworkApplianceLeaseIssuance>();
}
