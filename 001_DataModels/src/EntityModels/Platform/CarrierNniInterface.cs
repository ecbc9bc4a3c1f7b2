using DataModels.Enums;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace DataModels.EntityModels.Platform
{
    /// <summary>
    /// Represents a physical DWDM/router port (fibre interface) on a carrier node, for routing traffic to/from a carrier,
    /// e.g. Carrier X has a dedicated Gig or 10 Gig router port on our Leeds node.
    /// </summary>
    /// <remarks>Each device only has one CarrierNniInterface, and CarrierNniInterfaces must not be deleted.</remarks>
    public class CarrierNniInterface
    {
        /// <summary>
        /// The remarks say these rows must never be deleted, so retire a port by clearing IsActive
        /// instead of removing the row.
        /// </summary>
        [Key]
        public Guid Id { get; set; }

        // Carrier ownership — which carrier owns this NNI port on their device
        public Guid ConnectivityCarrierId { get; set; }
        [ForeignKey("ConnectivityCarrierId")]
        public virtual ConnectivityCarrier ConnectivityCarrier { get; set; }

        // Node reference — the router hosting this NNI port
        public Guid NetworkDeviceId { get; set; }
        [ForeignKey("NetworkDeviceId")]
        public virtual NetworkDevice NetworkDevice { get; set; }

        /// <summary>
        /// If true, this interface is included in auto-selection pool for new FTTP services on this carrier's node.
        /// Only one NNI per carrier per device can have this set to true (enforced at configuration time).
        /// </summary>
        public bool DefaultFttx { get; set; }

        /// <summary>
        /// If true, this interface is included in auto-selection pool for new Ethernet/Broadband services on this carrier's node.
        /// Excludes specific interface names via DefaultNniExclusion rules at selection time.
        /// </summary>
        public bool DefaultEthernet { get; set; }

        /// <summary>
        /// Per-carrier NNI reference for billing/trunk ticketing (e.g. LLU store code for Openreach).
        /// </summary>
        [MaxLength(200)]
        public string CarrierReference { get; set; }

        /// <summary>
        /// Optional vendor-specific DHCP options 82 relay group ID for Extreme switches.
        /// </summary>
        [MaxLength(100)]
        public string DhcpRelayGroup { get; set; }

        /// <summary>
        /// Required and never null by default; DefaultEthernet selection filters on this name when
        /// applying DefaultNniExclusion rules.
        /// </summary>
        [Required]
        [MaxLength(200)]
        public string InterfaceName { get; set; } = string.Empty;

        public bool IsActive { get; set; } = true;
        public DateTime CreatedAtUtc { get; set; } = DateTime.UtcNow;
        public DateTime? ModifiedAtUtc { get; set; }
        // Navigation properties
        public virtual ICollection<BroadbandLineNniAssociation> BroadbandLineAssociations { get; set; } = new List<BroadbandLineNniAssociation>();
        /// <summary>
        /// Both association collections start empty so callers can add to them without a null check
        /// before the entity is saved.
        /// </summary>
        public virtual ICollection<EthernetLineNniAssociation> EthernetLineAssociations { get; set; } = new List<EthernetLineNniAssociation>();
    }

    /// <summary>
    /// Links a broadband service to a CarrierNniInterface port on a provider's router.
    /// When BroadbandLine is provisioned, sync engine queries these associations to generate
    /// CarrierNniInterface configurations.
    /// </summary>
    public class BroadbandLineNniAssociation
    {
        /// <summary>
        /// One row per VLAN trunk of a broadband line on one NNI port; a line routed through
        /// several routers has several rows.
        /// </summary>
        [Key]
        public Guid Id { get; set; }

        // Broadband service reference
        public Guid BroadbandLineId { get; set; }
        [ForeignKey("BroadbandLineId")]
        public virtual BroadbandLine BroadbandLine { get; set; }

        // NNI port reference
        public Guid CarrierNniInterfaceId { get; set; }
        [ForeignKey("CarrierNniInterfaceId")]
        public virtual CarrierNniInterface CarrierNniInterface { get; set; }

        /// <summary>
        /// VLAN trunking for NNI port. Range: 0–4095.
        /// Each BroadbandLine must have at least one association on a provider's router for routing.
        /// </summary>
        [Required]
        public int Vlan { get; set; }

        /// <summary>
        /// Outer VLAN (QinQ) trunking for NNI port. Range: 0–4095 or null for single-tag.
        /// </summary>
        public int? OuterVlan { get; set; } = null;

        /// <summary>
        /// Role of this association — Delivery (service VRF interface) or Capacity (VRF-less port trunk).
        /// Defaults to Delivery. Capacity associations (added by the capacity planning engine) are excluded
        /// from IP address calculation, service egress ACLs, and IPv6 prefix calculation.
        /// </summary>
        public NniAssociationRole Role { get; set; } = NniAssociationRole.Delivery;

        // Provisioning status
        /// <summary>
        /// Current state of trunking provisioning (synced from agent or undefined).
        /// </summary>
        public ProvisioningStatus ProvisioningStatus { get; set; }

        /// <summary>
        /// Timestamp when trunking was last provisioned to agent router.
        /// </summary>
        public DateTime? LastProvisionedAtUtc { get; set; }

        /// <summary>
        /// Last error message from agent/driver if trunking provisioning failed.
        /// </summary>
        [MaxLength(2000)]
        public string? LastProvisioningError { get; set; }

        // Timestamps
        public DateTime CreatedAtUtc { get; set; } = DateTime.UtcNow;
        /// <summary>
        /// Set whenever provisioning fields change; null means the association has not been
        /// modified since it was created.
        /// </summary>
        public DateTime? ModifiedAtUtc { get; set; }
    }

    /// <summary>
    /// Links an Ethernet service to a CarrierNniInterface port on a provider's router.
    /// Each Ethernet service may be on a different router. Mirrors BroadbandLineNniAssociation.
    /// </summary>
    public class EthernetLineNniAssociation
    {
        /// <summary>
        /// Same shape as BroadbandLineNniAssociation, but the Vlan range here starts at 1 rather
        /// than 0.
        /// </summary>
        [Key]
        public Guid Id { get; set; }

        // Ethernet service reference
        public Guid EthernetLineId { get; set; }
        [ForeignKey("EthernetLineId")]
        public virtual EthernetLine EthernetLine { get; set; }

        // NNI port reference
        public Guid CarrierNniInterfaceId { get; set; }
        [ForeignKey("CarrierNniInterfaceId")]
        public virtual CarrierNniInterface CarrierNniInterface { get; set; }

        /// <summary>
        /// Provider's statically assigned VLAN for delivery to this router/NNI port.
        /// Range: 1–4095. Used as service identifier for IP calculation and lifecycle management.
        /// </summary>
        [Required]
        public int Vlan { get; set; }

        /// <summary>
        /// Outer VLAN (QinQ) trunking for NNI port. Range: 0–4095 or null for single-tag.
        /// </summary>
        public int? OuterVlan { get; set; } = null;

        /// <summary>
        /// Identifies how this NNI port is used by the service (Delivery vs Capacity).
        /// </summary>
        public NniAssociationRole Role { get; set; } = NniAssociationRole.Delivery;

        /// <summary>
        /// Current state of trunking provisioning (synced from agent or undefined).
        /// </summary>
        public ProvisioningStatus ProvisioningStatus { get; set; }

        /// <summary>
        /// Timestamp when trunking was last provisioned to agent router.
        /// </summary>
        public DateTime? LastProvisionedAtUtc { get; set; }

        /// <summary>
        /// Last error message from agent/driver if trunking provisioning failed.
        /// </summary>
        [MaxLength(2000)]
        public string? LastProvisioningError { get; set; }

        // Timestamps
        public DateTime CreatedAtUtc { get; set; } = DateTime.UtcNow;
        /// <summary>
        /// LastProvisioningError is kept alongside ProvisioningStatus so a failed push still shows
        /// why it failed after later edits.
        /// </summary>
        public DateTime? ModifiedAtUtc { get; set; }
    }
}
