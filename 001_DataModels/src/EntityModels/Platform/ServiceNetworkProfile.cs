using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using DataModels.Enums;

namespace DataModels.EntityModels.Platform;

/// <summary>
/// Named template that can be applied to a Service, FttxService, IpAddressServiceAddon,
/// IpBlock, or WifiTenant to seed the required allocation slots in bulk.
/// </summary>
public class ServiceNetworkProfile
{
    /// <summary>
    /// The allocations list has no key of its own. Each slot exists only as part of this profile.
    /// </summary>
    [Key]
    public Guid Id { get; set; }

    [Required]
    [MaxLength(100)]
    public string Name { get; set; } = string.Empty;

    [MaxLength(500)]
    public string? Description { get; set; }

    /// <summary>
    /// Optional FTTX profile (e.g. GPON vs XGS-PON allocation rules).
    /// </summary>
    public Guid? ConnectivityCarrierFttxProductId { get; set; }

    [ForeignKey(nameof(ConnectivityCarrierFttxProductId))]
    public virtual ConnectivityCarrierFttxProduct? ConnectivityCarrierFttxProduct { get; set; }

    /// <summary>
    /// Slot definitions that will be created on each consuming entity.
    /// </summary>
    public List<NetworkProfileAllocation> Allocations { get; set; } = new();

    /// <summary>
    /// Clearing this flag keeps the profile for entities already seeded from it while marking it as
    /// not active.
    /// </summary>
    public bool IsActive { get; set; } = true;

    public DateTime CreatedAtUtc { get; set; } = DateTime.UtcNow;
    /// <summary>
    /// This stays null until the first edit, so a null value means the profile has never been
    /// modified.
    /// </summary>
    public DateTime? ModifiedAtUtc { get; set; }
}

/// <summary>
/// Single allocation slot within a ServiceNetworkProfile.
/// Materialises as a row in the consuming entity's allocations table (e.g. ServiceNetworkAllocation).
/// </summary>
public class NetworkProfileAllocation
{
    /// <summary>
    /// Purpose is the only text that tells slots apart inside one profile, and nothing shown here
    /// requires it to be unique.
    /// </summary>
    [MaxLength(100)]
    public string Purpose { get; set; } = string.Empty;

    public IpAddressVersion IpVersion { get; set; }

    /// <summary>
    /// e.g. 24 for a /24 IPv4 block, 48 for a /48 IPv6 block.
    /// </summary>
    public int PrefixLength { get; set; }

    /// <summary>
    /// PrefixLength is not range-checked here. Values valid for IPv4 (0 to 32) differ from those
    /// for IPv6 (0 to 128), so any check has to look at IpVersion.
    /// </summary>
    public IpAllocationType AllocationType { get; set; }
}
