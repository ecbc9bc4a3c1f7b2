using DataModels.Enums;
using DataModels.EntityModels.Commercial;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace DataModels.EntityModels.Platform
{
    /// <summary>
    /// Call Detail Record for telephony analytics and billing reconciliation
    /// Stores complete call information from FreeSwitch CDR with quality metrics
    /// </summary>
    public class CallDetailRecord
    {
        /// <summary>
        /// Primary key. The duration fields and the timestamps are stored independently, and
        /// nothing here checks them against each other. AnswerTimeUtc is null for an unanswered
        /// call. ChargedAmount and WholesaleCost keep four decimal places. MosScore is kept as an
        /// integer from 1 to 100 on a 1 to 5 scale, for example 4.2 is stored as 84. CallFlow,
        /// CustomerSipTrunkId and the quality metrics may be null on older records, so readers must
        /// allow for missing values.
        /// </summary>
        public Guid Id { get; set; }
        
        /// <summary>
        /// Foreign key to PhoneSystem (Customer PBX switch)
        /// </summary>
        public Guid? PhoneSystemId { get; set; }
        
        /// <summary>
        /// Foreign key to Extension
        /// </summary>
        public Guid? ExtensionId { get; set; }
        
        /// <summary>
        /// When the call was made (UTC)
        /// </summary>
        public DateTime CallDateUtc { get; set; }
        
        /// <summary>
        /// Direction of the call (Inbound = from carrier to PBX, Outbound = PBX to carrier)
        /// </summary>
        public CallDirection Direction { get; set; }
        
        /// <summary>
        /// Caller ID / Source number
        /// </summary>
        [Required]
        [MaxLength(50)]
        public string CallerNumber { get; set; } = null!;
        
        /// <summary>
        /// Called number / Destination number
        /// </summary>
        [Required]
        [MaxLength(50)]
        public string CalledNumber { get; set; } = null!;
        
        /// <summary>
        /// Call start time (UTC)
        /// </summary>
        public DateTime StartTimeUtc { get; set; }
        
        /// <summary>
        /// Call answer time (UTC)
        /// </summary>
        public DateTime? AnswerTimeUtc { get; set; }
        
        /// <summary>
        /// Call end time (UTC)
        /// </summary>
        public DateTime EndTimeUtc { get; set; }
        
        /// <summary>
        /// Ring duration in seconds
        /// </summary>
        public int RingDurationSeconds { get; set; }
        
        /// <summary>
        /// Call talk time in seconds
        /// </summary>
        public int TalkDurationSeconds { get; set; }
        
        /// <summary>
        /// Total call duration in seconds
        /// </summary>
        public int TotalDurationSeconds { get; set; }
        
        /// <summary>
        /// Call outcome/disposition
        /// </summary>
        public CallDisposition Disposition { get; set; }
        
        /// <summary>
        /// Hangup reason/additional disposition detail
        /// </summary>
        [MaxLength(100)]
        public string? DispositionDetail { get; set; }

        /// <summary>
        /// Ordered sequence of B-leg routing attempts executed by FreeSwitch during this call.
        /// Each entry records the destination, hangup cause, SIP code and duration for one routing step.
        /// Null for calls processed before failover reporting was introduced.
        /// </summary>
        [Column(TypeName = "nvarchar(max)")]
        public string? CallFlow { get; set; }
        
        /// <summary>
        /// FreeSwitch unique call identifier - matches cdr.call.call_id/uuid field
        /// </summary>
        public Guid CallId { get; set; }
        
        /// <summary>
        /// Amount charged for this call
        /// </summary>
        [Column(TypeName = "decimal(18, 4)")]
        public decimal ChargedAmount { get; set; }
        
        /// <summary>
        /// Wholesale cost from carrier
        /// </summary>
        [Column(TypeName = "decimal(18, 4)")]
        public decimal? WholesaleCost { get; set; }
        
        /// <summary>
        /// Indicates if call used included package minutes
        /// </summary>
        public bool UsedPackageMinutes { get; set; }
        
        /// <summary>
        /// The trunk group this call used for outbound routing.
        /// </summary>
        public Guid? TrunkGroupId { get; set; }

        /// <summary>
        /// The type of trunk group used (MainNational or MobileReroute).
        /// </summary>
        public TrunkGroupType? TrunkGroupType { get; set; }
        
        /// <summary>
        /// The customer SIP trunk (firewall/WAN IP) that originated this call.
        /// Enables per-WAN-IP call accounting and billing for multi-home PBX deployments.
        /// Null for calls processed before WAN IP attribution was introduced.
        /// </summary>
        public Guid? CustomerSipTrunkId { get; set; }
        
        /// <summary>
        /// Indicates if call was recorded
        /// </summary>
        public bool WasRecorded { get; set; }
        
        /// <summary>
        /// Associated recording ID if recorded
        /// </summary>
        public Guid? RecordingId { get; set; }
        
        /// <summary>
        /// Recording navigation property
        /// </summary>
        public virtual Recording? Recording { get; set; }

        /// <summary>
        /// Mean Opinion Score (MOS) - voice quality metric (1-5 scale, stored as 1-100)
        /// </summary>
        public int? MosScore { get; set; }
        
        /// <summary>
        /// Packet loss percentage (0-100)
        /// </summary>
        public int? PacketLoss { get; set; }
        
        /// <summary>
        /// Jitter in milliseconds
        /// </summary>
        public int? Jitter { get; set; }
        
        /// <summary>
        /// Latency in milliseconds
        /// </summary>
        public int? Latency { get; set; }
        
        /// <summary>
        /// When this CDR record was created
        /// </summary>
        public DateTime CreatedAtUtc { get; set; } = DateTime.UtcNow;
        
        /// <summary>
        /// Collection of charge records for this CDR
        /// </summary>
        public virtual ICollection<DataModels.EntityModels.Commercial.CallCharge> CallCharges { get; set; } = new List<DataModels.EntityModels.Commercial.CallCharge>();
    }
}
