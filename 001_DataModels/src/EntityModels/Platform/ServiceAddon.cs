using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace DataModels.EntityModels.Platform;

/// <summary>
/// Abstract base class for service-specific add-ons that link to instantiated services.
/// Stores pricing snapshots and service-specific configuration.
/// Uses Table-Per-Hierarchy (TPH) inheritance pattern.
/// </summary>
public abstract class ServiceAddon
{
    /// <summary>
    /// Unique identifier for this service add-on instance
    /// </summary>
    public Guid Id { get; set; }

    /// <summary>
    /// Foreign key to the Service
    /// </summary>
    public Guid ServiceId { get; set; }

    /// <summary>
    /// The service this add-on is attached to
    /// </summary>
    public virtual Service Service { get; set; } = null!;

    /// <summary>
    /// Foreign key to the Add-on definition from catalog
    /// </summary>
    public Guid AddonId { get; set; }

    /// <summary>
    /// Navigation property to the add-on definition from catalog
    /// </summary>
    public virtual DataModels.EntityModels.Commercial.Addon Addon { get; set; } = null!;

    /// <summary>
    /// Snapshot of recurring charge (MRC) at activation time.
    /// Preserves pricing even if catalog price changes later.
    /// </summary>
    [Column(TypeName = "decimal(18, 2)")]
    public decimal RecurringChargeSnapshot { get; set; }

    /// <summary>
    /// Snapshot of setup fee (NRC) at activation time
    /// </summary>
    [Column(TypeName = "decimal(18, 2)")]
    public decimal SetupFeeSnapshot { get; set; }

    /// <summary>
    /// When this add-on was activated/provisioned
    /// </summary>
    public DateTime ActivatedAtUtc { get; set; } = DateTime.UtcNow;

    /// <summary>
    /// When this add-on was deactivated (if applicable)
    /// </summary>
    public DateTime? DeactivatedAtUtc { get; set; }

    /// <summary>
    /// Whether this add-on is currently active and billable
    /// </summary>
    public bool IsActive { get; set; } = true;

    /// <summary>
    /// User who activated this add-on
    /// </summary>
    public string? ActivatedByUserId { get; set; }

    /// <summary>
    /// User who deactivated this add-on
    /// </summary>
    public string? DeactivatedByUserId { get; set; }

    /// <summary>
    /// JSON containing additional add-on-specific metadata
    /// </summary>
    [Column(TypeName = "nvarchar(max)")]
    public string? MetadataJson { get; set; }

    /// <summary>
    /// Billing interval for this add-on relative to the owning service.
    /// 1 = same cadence as the service (monthly by default).
    /// 3 = quarterly (bills every 3 months alongside every 3rd service cycle).
    /// 12 = annually.
    /// Must be > 0.
    /// </summary>
    public int BillingIntervalMonths { get; set; } = 1;

    /// <summary>
    /// The constructor is protected so that only the concrete add-on types can be created; with TPH
    /// all of them share one table and are told apart by their runtime type.
    /// </summary>
    protected ServiceAddon() { }
}

/// <summary>
/// Simple service add-on with no additional service-specific configuration.
/// Used for features like static IPs, SMS, international roaming that just need basic billing tracking.
/// </summary>
public class SimpleServiceAddon : ServiceAddon
{
    /// <summary>
    /// This type adds no columns. Every field it needs comes from the base, so its rows leave all
    /// subtype-specific columns empty in the shared table.
    /// </summary>
    public SimpleServiceAddon()
    {
    }
}

/// <summary>
/// IP Address add-on with service-specific IP allocation details.
/// Useful for static IPs, dynamic IPs, etc.
/// </summary>
public class IpAddressServiceAddon : ServiceAddon
{
    /// <summary>
    /// Allocated IP address
    /// </summary>
    [StringLength(45)] // Supports IPv6
    public string? IpAddress { get; set; }

    /// <summary>
    /// Subnet mask
    /// </summary>
    [StringLength(20)]
    public string? SubnetMask { get; set; }

    /// <summary>
    /// Gateway address
    /// </summary>
    [StringLength(45)]
    public string? Gateway { get; set; }

    /// <summary>
    /// DNS servers (comma-separated)
    /// </summary>
    [StringLength(200)]
    public string? DnsServers { get; set; }

    /// <summary>
    /// When the IP was allocated
    /// </summary>
    public DateTime? AllocationDate { get; set; }

    /// <summary>
    /// IP Type: Static, Dynamic, Floating
    /// </summary>
    [StringLength(50)]
    public string? IpType { get; set; }

    /// <summary>
    /// All IP fields are nullable so that an add-on can be saved before an address is allocated.
    /// AllocationDate stays null until that happens.
    /// </summary>
    public IpAddressServiceAddon()
    {
    }
}

/// <summary>
/// Hardware device add-on for services that include physical equipment (routers, IoT devices, etc.).
/// </summary>
public class HardwareServiceAddon : ServiceAddon
{
    /// <summary>
    /// Device serial number
    /// </summary>
    [StringLength(100)]
    public string? SerialNumber { get; set; }

    /// <summary>
    /// MAC address of the device
    /// </summary>
    [StringLength(17)]
    public string? MacAddress { get; set; }

    /// <summary>
    /// Date the device was provisioned
    /// </summary>
    public DateTime? ProvisionedDate { get; set; }

    /// <summary>
    /// Firmware version
    /// </summary>
    [StringLength(50)]
    public string? FirmwareVersion { get; set; }

    /// <summary>
    /// Warranty expiry date
    /// </summary>
    public DateTime? WarrantyExpiryDate { get; set; }

    /// <summary>
    /// Physical location/installation address
    /// </summary>
    [StringLength(200)]
    public string? PhysicalLocation { get; set; }

    /// <summary>
    /// Device status: Active, Faulty, Returned, Replaced
    /// </summary>
    [StringLength(50)]
    public string? DeviceStatus { get; set; }

    /// <summary>
    /// Every device field is optional, so a hardware add-on can be billed before a serial or MAC
    /// address is known. The MAC length of 17 fits the colon-separated form, for example six pairs
    /// plus five separators.
    /// </summary>
    public HardwareServiceAddon()
    {
    }
}

/// <summary>
/// Managed router add-on with TR-069 ACS configuration and connection details.
/// Extends HardwareServiceAddon for routers that support remote management.
/// </summary>
public class ManagedRouterServiceAddon : HardwareServiceAddon
{
    /// <summary>
    /// TR-069 ACS server URL
    /// </summary>
    [StringLength(500)]
    public string? AcsUrl { get; set; }

    /// <summary>
    /// TR-069 ACS authentication username
    /// </summary>
    [StringLength(100)]
    public string? AcsUsername { get; set; }

    /// <summary>
    /// TR-069 ACS authentication password hash
    /// </summary>
    [StringLength(500)]
    public string? AcsPasswordHash { get; set; }

    /// <summary>
    /// Last time the device contacted ACS
    /// </summary>
    public DateTime? LastAcsContactUtc { get; set; }

    /// <summary>
    /// JSON containing router configuration (SSID, channel, security settings, etc.)
    /// </summary>
    [Column(TypeName = "nvarchar(max)")]
    public string? ConfigurationJson { get; set; }

    /// <summary>
    /// LAN subnet
    /// </summary>
    [StringLength(50)]
    public string? LanSubnet { get; set; }

    /// <summary>
    /// WAN IP address
    /// </summary>
    [StringLength(45)]
    public string? WanIpAddress { get; set; }

    /// <summary>
    /// Device uptime in seconds
    /// </summary>
    public long? UptimeSeconds { get; set; }

    /// <summary>
    /// Online status
    /// </summary>
    public bool IsOnline { get; set; }

    /// <summary>
    /// This type inherits every hardware column, so it shares those columns with
    /// HardwareServiceAddon in the TPH table. IsOnline defaults to false until the router's status
    /// is recorded.
    /// </summary>
    public ManagedRouterServiceAddon()
    {
    }
}
