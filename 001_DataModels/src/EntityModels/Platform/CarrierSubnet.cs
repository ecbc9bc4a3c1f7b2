using System;

namespace DataModels.EntityModels.Platform
{
    /// <summary>
    /// Represents a CIDR block assigned to a carrier for allowed SIP traffic.
    /// </summary>
    public class CarrierSubnet
    {
        /// <summary>
        /// Unique identifier for this subnet entry.
        /// </summary>
        public Guid Id { get; set; }

        /// <summary>
        /// CIDR notation (e.g., 10.10.10.0/24) identifying the carrier network.
        /// </summary>
        public string CIDR { get; set; } = null!;

        /// <summary>
        /// Foreign key to the parent VoiceCarrier.
        /// </summary>
        public Guid CarrierId { get; set; }

        /// <summary>
        /// Navigation property back to the parent VoiceCarrier.
        /// </summary>
        public virtual VoiceCarrier Carrier { get; set; } = null!;
    }
}
