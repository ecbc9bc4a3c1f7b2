using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using DataModels.Enums;

namespace DataModels.EntityModels.Platform
{
    /// <summary>
    /// Represents an IP address block or single address in the IP Address Manager.
    /// Supports hierarchical tree structure where allocations can nest within other allocations.
    /// </summary>
    public class IpAllocation
    {
        /// <summary>
        /// Children point at their parent through ParentAllocationId, so the tree is stored as
        /// adjacency rows and any walk through the nesting means loading ChildAllocations level by
        /// level.
        /// </summary>
        [Key]
        public Guid Id { get; set; }

        /// <summary>
        /// Parent allocation for tree hierarchy nesting.
        /// Null indicates this is a root-level allocation.
        /// </summary>
        public Guid? ParentAllocationId { get; set; }

        /// <summary>
        /// Nothing shown here stops an allocation from naming itself or a descendant as parent, so
        /// code that walks upward should guard against cycles.
        /// </summary>
        [ForeignKey("ParentAllocationId")]
        public virtual IpAllocation? ParentAllocation { get; set; }

        /// <summary>
        /// Self-referential collection of child allocations nested within this allocation.
        /// </summary>
        public virtual ICollection<IpAllocation> ChildAllocations { get; set; } = new List<IpAllocation>();

        /// <summary>
        /// The network address of this allocation.
        /// Format: IP address (e.g., "192.168.1.0") or single host (e.g., "192.168.1.100")
        /// </summary>
        [Required]
        [MaxLength(50)]
        public string NetworkAddress { get; set; } = string.Empty;

        /// <summary>
        /// CIDR prefix length indicating the size of the network.
        /// Range 0-128. Examples:
        /// - 32 = single IPv4 host
        /// - 128 = single IPv6 host
        /// - 8, 16, 24 = common IPv4 network sizes
        /// - 48, 56, 64 = common IPv6 network sizes
        /// </summary>
        [Range(0, 128)]
        public int PrefixLength { get; set; }

        /// <summary>
        /// IP version (IPv4 or IPv6).
        /// </summary>
        public IpAddressVersion IpVersion { get; set; }

        /// <summary>
        /// VRF this allocation belongs to.
        /// </summary>
        public Guid? VrfId { get; set; }

        /// <summary>
        /// A null VrfId leaves the allocation outside any VRF, so two allocations with the same
        /// address and prefix can be told apart only by their VRF.
        /// </summary>
        [ForeignKey("VrfId")]
        public virtual Vrf? Vrf { get; set; }

        /// <summary>
        /// Status indicating whether this allocation is available, reserved, allocated, deprecated, or released.
        /// </summary>
        public IpAllocationStatus Status { get; set; } = IpAllocationStatus.Available;

        /// <summary>
        /// Type of allocation indicating what this IP space is used for.
        /// </summary>
        public IpAllocationType AllocationType { get; set; }

        /// <summary>
        /// List of allocation types permitted to nest as children of this allocation.
        /// </summary>
        public List<IpAllocationType> PermittedChildAllocations { get; set; } = new();

        /// <summary>
        /// Human-readable description of what this allocation is used for.
        /// </summary>
        [MaxLength(500)]
        public string? Description { get; set; }

        /// <summary>
        /// External reference for cross-system linking (e.g., Git PR URL, IP Fabric inventory ID, ticket number).
        /// </summary>
        [MaxLength(100)]
        public string? Reference { get; set; }

        /// <summary>
        /// Link to a Service entity when this allocation is used for hosted services.
        /// </summary>
        public Guid? ServiceId { get; set; }

        /// <summary>
        /// Service, SimSolution, Sim and NetworkDevice are separate nullable links. Nothing in this
        /// entity keeps more than one of them from being set at once.
        /// </summary>
        [ForeignKey("ServiceId")]
        public virtual Service? Service { get; set; }

        /// <summary>
        /// Link to a SimSolution when this allocation is part of a modular SIM solution.
        /// </summary>
        public Guid? SimSolutionId { get; set; }

        [ForeignKey("SimSolutionId")]
        public virtual SimSolution? SimSolution { get; set; }

        /// <summary>
        /// Link to a SIM when this allocation is assigned to a specific SIM component.
        /// </summary>
        public Guid? SimId { get; set; }

        [ForeignKey("SimId")]
        public virtual Sim? Sim { get; set; }

        /// <summary>
        /// Link to a NetworkDevice when this allocation is assigned to a device interface.
        /// </summary>
        public Guid? NetworkDeviceId { get; set; }

        /// <summary>
        /// NetworkInterfaceName is free text, stored next to NetworkDeviceId instead of as a key,
        /// so a renamed interface on the device is not updated here.
        /// </summary>
        [ForeignKey("NetworkDeviceId")]
        public virtual NetworkDevice? NetworkDevice { get; set; }

        /// <summary>
        /// Interface name on the device (e.g., "Loopback0", "GigabitEthernet0/0", "vlan.0", "vlan.(99%300)").
        /// </summary>
        [MaxLength(200)]
        public string? NetworkInterfaceName { get; set; }

        /// <summary>
        /// Timestamp when this allocation was allocated.
        /// </summary>
        public DateTime? AllocatedAtUtc { get; set; }

        /// <summary>
        /// Timestamp when this allocation was released.
        /// </summary>
        public DateTime? ReleasedAtUtc { get; set; }

        /// <summary>
        /// User ID of the administrator who created this allocation.
        /// </summary>
        public string? CreatedByUserId { get; set; }

        /// <summary>
        /// Timestamp when this allocation was created.
        /// </summary>
        public DateTime CreatedAtUtc { get; set; } = DateTime.UtcNow;

        /// <summary>
        /// Timestamp when this allocation was last modified.
        /// </summary>
        public DateTime? ModifiedAtUtc { get; set; }

        /// <summary>
        /// User ID of the administrator who last modified this allocation.
        /// </summary>
        public string? ModifiedByUserId { get; set; }
    }
}
