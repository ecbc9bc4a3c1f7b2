using DataModels.Enums;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace DataModels.EntityModels.Platform
{
    /// <summary>
    /// Audit row recording one transition on a supervisor path.
    /// </summary>
    public class SupervisorPathHistory
    {
        /// <summary>Stable identifier of this history row.</summary>
        [Key]
        public Guid Id { get; set; }

        /// <summary>The supervisor this transition happened on.</summary>
        [Required]
        public Guid SupervisorDeviceId { get; set; }

        /// <summary>
        /// Navigation to the supervisor the transition happened on, resolved through
        /// SupervisorDeviceId and null until loaded. Each row pairs PreviousState with NewState and
        /// records the Version the state row reached afterwards, so rows for one path can be
        /// ordered by Version as well as by time. DetectedAtUtc comes from the device, while
        /// ReportedAtUtc defaults to the server clock when the object is created, so the two can
        /// differ by transport delay or clock skew. Rows with Synthetic set are seeded baselines
        /// and may repeat the same state on both sides.
        /// </summary>
        [ForeignKey(nameof(SupervisorDeviceId))]
        public virtual SupervisorDevice? SupervisorDevice { get; set; }

        /// <summary>Which supervisor path the transition occurred on.</summary>
        [Required]
        public SupervisorNetworkPath Path { get; set; }

        /// <summary>The state the path transitioned to.</summary>
        [Required]
        public SupervisorPathHealthState NewState { get; set; }

        /// <summary>The state the path transitioned from. May equal <see cref="NewState"/> for a synthetic row.</summary>
        [Required]
        public SupervisorPathHealthState PreviousState { get; set; }

        /// <summary>The state-row version after this transition.</summary>
        [Required]
        public long Version { get; set; }

        /// <summary>UTC time the transition was detected on the device.</summary>
        [Required]
        public DateTime DetectedAtUtc { get; set; }

        /// <summary>RTT in milliseconds at the transition, where measured.</summary>
        public int? RttMs { get; set; }

        /// <summary>Device's own view of link state, where reported.</summary>
        public bool? DeviceViewUp { get; set; }

        /// <summary>
        /// Which fabric this transition was observed on — "a" (gateway) or "b" (cloud).
        /// </summary>
        [Required]
        [MaxLength(1)]
        public string Fabric { get; set; } = "a";

        /// <summary>Guid of the signalling profile that produced this transition.</summary>
        public Guid? SignallingProfileId { get; set; }

        /// <summary>Identity that suppressed this transition, if any.</summary>
        [MaxLength(100)]
        public string? SuppressedBy { get; set; }

        /// <summary>True for baseline snapshot rows seeded rather than recorded from a real transition.</summary>
        [Required]
        public bool Synthetic { get; set; }

        /// <summary>UTC time the row was accepted server-side.</summary>
        [Required]
        public DateTime ReportedAtUtc { get; set; } = DateTime.UtcNow;
    }
}
