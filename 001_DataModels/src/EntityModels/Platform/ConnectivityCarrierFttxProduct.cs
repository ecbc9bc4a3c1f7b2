using DataModels.Enums;
using DataModels.EntityModels.Commercial;
using System;
using System.Collections.Generic;

namespace DataModels.EntityModels.Platform
{
    /// <summary>
    /// FTTX (Fiber-to-the-X) product from a connectivity carrier.
    /// </summary>
    public class ConnectivityCarrierFttxProduct
    {
        /// <summary>
        /// Primary key; the remaining fields describe a single product code offered by the carrier
        /// named by ConnectivityCarrierId.
        /// </summary>
        public Guid Id { get; set; }

        public Guid ConnectivityCarrierId { get; set; }
        public virtual ConnectivityCarrier ConnectivityCarrier { get; set; }

        public string Code { get; set; }
        public string Name { get; set; }

        /// <summary>
        /// Upload speed in Mbps (upstream from CPE to network).
        /// </summary>
        public int UpstreamMbps { get; set; }

        /// <summary>
        /// Download speed in Mbps (downstream from network to CPE).
        /// </summary>
        public int DownstreamMbps { get; set; }

        /// <summary>
        /// Network layer for this product (Layer 2 or Layer 3).
        /// </summary>
        public NetworkLayer Layer { get; set; }

        /// <summary>
        /// If true, this carrier only supports residential addresses for FTTX circuits.
        /// </summary>
        public bool ResidentialAddressesOnly { get; set; }

        /// <summary>
        /// Defaults to the UTC time the object is constructed, so a row loaded from the database
        /// keeps its stored value rather than this default.
        /// </summary>
        public DateTime CreatedAtUtc { get; set; } = DateTime.UtcNow;
        public DateTime? ModifiedAtUtc { get; set; }
        /// <summary>
        /// Soft-delete flag: the row stays in place so existing service product mappings can still
        /// resolve it, and DeletedAtUtc records when it was retired.
        /// </summary>
        public bool IsDeleted { get; set; } = false;
        public DateTime? DeletedAtUtc { get; set; }

        // Navigation property — service product mappings that reference this carrier FTTX product
        public virtual ICollection<ServiceProductCarrierMapping> ServiceProductMappings { get; set; } = new List<ServiceProductCarrierMapping>();
    }
}
