using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using DataModels.EntityModels.Commercial;

namespace DataModels.EntityModels.Platform;

/// <summary>
/// Configuration node for a mobile SIM provisioning solution.
/// Owns SIMs, IP allocations, and network coverage profiles as children.
/// Each organisation can have multiple SIM solutions without needing sub-tenants.
/// </summary>
public class SimSolution
{
    /// <summary>
    /// Primary key
    /// </summary>
    public Guid Id { get; set; }

    /// <summary>
    /// The organisation that owns this configuration node
    /// </summary>
    public Guid OrganisationId { get; set; }
    /// <summary>
    /// Required owner. Each SIM solution belongs to exactly one organisation, and one organisation
    /// may own many solutions.
    /// </summary>
    public virtual Organisation Organisation { get; set; } = null!;

    /// <summary>
    /// Display name for this SIM solution (e.g. "Executive Devices", "Field Workers")
    /// </summary>
    [Required]
    [MaxLength(200)]
    public string Name { get; set; } = string.Empty;

    /// <summary>
    /// Optional back-reference (e.g. work order number, contract ref)
    /// </summary>
    [MaxLength(100)]
    public string Reference { get; set; } = string.Empty;

    /// <summary>
    /// VRF (on-net VPN) through which SIMs are back-hauled.
    /// </summary>
    public Guid? VrfId { get; set; }

    /// <summary>
    /// Navigation property to the on-net VRF
    /// </summary>
    [ForeignKey(nameof(VrfId))]
    public virtual Vrf? Vrf { get; set; }

    /// <summary>
    /// Primary DNS resolver to be used by the SIMs.
    /// </summary>
    [MaxLength(50)]
    public string? PrimaryDnsResolver { get; set; }

    /// <summary>
    /// Secondary DNS resolver (optional).
    /// </summary>
    [MaxLength(50)]
    public string? SecondaryDnsResolver { get; set; }

    /// <summary>
    /// Default Network Coverage Profile for new SIMs added to this solution.
    /// </summary>
    public Guid? DefaultCoverageProfileId { get; set; }

    /// <summary>
    /// Navigation property to the default coverage profile
    /// </summary>
    [ForeignKey(nameof(DefaultCoverageProfileId))]
    public virtual SimNetworkCoverageProfile? DefaultCoverageProfile { get; set; }

    /// <summary>
    /// Whether child organisations may view and use this SIM solution.
    /// When false, only SIMs belonging directly to this organisation are visible.
    /// </summary>
    public bool AvailableToChildOrganisations { get; set; }

    /// <summary>
    /// The SIMs owned by this solution
    /// </summary>
    public virtual ICollection<Sim> Sims { get; set; } = new List<Sim>();

    /// <summary>
    /// The IP allocations owned by this solution
    /// </summary>
    public virtual ICollection<IpAllocation> IpAllocations { get; set; } = new List<IpAllocation>();

    /// <summary>
    /// When this record was created
    /// </summary>
    public DateTime CreatedAtUtc { get; set; } = DateTime.UtcNow;

    /// <summary>
    /// Last time this record was modified
    /// </summary>
    public DateTime? ModifiedAtUtc { get; set; }
}
