using DataModels.Enums;

namespace DataModels.EntityModels.Platform
{
    /// <summary>
    /// Voice‑specific extension of Carrier.
    /// Adds SIP, PSTN, and routing properties.
    /// </summary>
    public class VoiceCarrier : Carrier
    {
        // ──────────────────────────────────────────────────────────────────────
        // SIP trunk settings (SIP authentication credentials and endpoints)
        // ──────────────────────────────────────────────────────────────────────
        public string SipUser { get; set; } = string.Empty;
        /// <summary>
        /// Carrier trunk credentials are stored as ordinary string columns on this entity.
        /// SipEndpoints uses the hostname:port form, and Subnets lists the CIDR blocks accepted for
        /// the carrier's SIP traffic.
        /// </summary>
        public string SipPassword { get; set; } = string.Empty;

        // List of SIP server endpoints (hostname:port)
        public List<string> SipEndpoints { get; set; } = new();

        // CIDR blocks for carrier network subnets (e.g., 10.10.10.0/24)
        public ICollection<CarrierSubnet> Subnets { get; set; } = new List<CarrierSubnet>();

        // Inbound call routing mode (how calls are routed to our system)
        public InboundRoutingMode InboundRoutingMode { get; set; } = InboundRoutingMode.DdiAsUsername;

        // Inbound authentication username (for username auth trunks) - typically empty string for ip_cidr mode
        public string? InboundUsername { get; set; }
        
        /// <summary>
        /// Both directions default to off, so a newly created carrier carries no inbound or
        /// outbound traffic until it is enabled.
        /// </summary>
        public bool EnabledForInbound { get; set; } = false;
        public bool EnabledForOutbound { get; set; } = false;
        
        // ──────────────────────────────────────────────────────────────────────
        // Operational flags and configuration
        // ──────────────────────────────────────────────────────────────────────
        public CliPresentationMode CliPresentationMode { get; set; } = CliPresentationMode.AnyNumber; // Customer number validation mode (only used for outbound)
        /// <summary>
        /// Routing picks lower numbers first. The default of 100 places a new carrier behind any
        /// carrier configured with a smaller value.
        /// </summary>
        public int RoutingPriority { get; set; } = 100; // Lower = higher priority (for LCR)
        
        // ──────────────────────────────────────────────────────────────────────
        // Performance and limits
        // ──────────────────────────────────────────────────────────────────────
        public int? MaxConcurrentCalls { get; set; }
        
        // ──────────────────────────────────────────────────────────────────────
        // Cost and quality metrics
        // ──────────────────────────────────────────────────────────────────────
        public decimal? EstimatedCostPerMinute { get; set; }
        /// <summary>
        /// QualityScore is a 0.0 to 5.0 MOS value held as a decimal. It is a different scale from
        /// the 1 to 100 integer used for MosScore on call detail records.
        /// </summary>
        public decimal? QualityScore { get; set; } // 0.0 - 5.0 scale using MOS (Mean Opinion Score)

        // Navigation: all PSTN numbers held under this carrier
        public virtual ICollection<PstnNumber> PstnNumbers { get; set; } = new List<PstnNumber>();
        
        // Navigation: trunk group memberships (routing pool references)
        public virtual ICollection<TrunkGroupMember> TrunkGroupMemberships { get; set; } = new List<TrunkGroupMember>();
    }

}
