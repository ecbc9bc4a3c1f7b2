using DataModels.Enums;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace DataModels.EntityModels.Platform
{
    /// <summary>
    /// The latest merged health of one supervisor path.
    /// </summary>
    public class SupervisorPathState
    {
        /// <summary>Stable identifier of this state row.</summary>
        [Key]
        public Guid Id { get; set; }

        /// <summary>The supervisor this path state belongs to.</summary>
        [Required]
        public Guid SupervisorDeviceId { get; set; }

        /// <summary>
        /// Navigation to the owning supervisor, keyed by SupervisorDeviceId. It is nullable because
        /// it stays null unless Entity Framework loads it or lazy loading fills it through the
        /// virtual property; the foreign key value is what actually ties the row to its supervisor.
        /// The row describes one path of that supervisor, with Fabric saying which of the two
        /// monitoring channels it was seen on. Fields such as DownstreamOk, LastRttMs and
        /// DeviceViewUp keep null as "not reported" rather than a false or zero reading.
        /// </summary>
        [ForeignKey(nameof(SupervisorDeviceId))]
        public virtual SupervisorDevice? SupervisorDevice { get; set; }

        /// <summary>Which supervisor path this row describes.</summary>
        [Required]
        public SupervisorNetworkPath Path { get; set; }

        /// <summary>Current merged health for the path.</summary>
        [Required]
        public SupervisorPathHealthState State { get; set; }

        /// <summary>
        /// Last known downstream validation status. Nullable: <c>null</c> means it is not known yet,
        /// which is distinct from an explicit false.
        /// </summary>
        public bool? DownstreamOk { get; set; }

        /// <summary>UTC time the path was last seen; <c>null</c> until first observation.</summary>
        public DateTime? LastSeenUtc { get; set; }

        /// <summary>Last measured round-trip time in milliseconds.</summary>
        public int? LastRttMs { get; set; }

        /// <summary>Device's own view of link state, where reported.</summary>
        public bool? DeviceViewUp { get; set; }

        /// <summary>How many up/down transitions have occurred on this path.</summary>
        [Required]
        public int FlapCount { get; set; }

        /// <summary>Version of this state row.</summary>
        [Required]
        public long Version { get; set; }

        /// <summary>UTC time of the last state change; <c>null</c> if never changed.</summary>
        public DateTime? UpdatedAtUtc { get; set; }

        /// <summary>UTC time this state took effect.</summary>
        [Required]
        public DateTime SinceUtc { get; set; } = DateTime.UtcNow;

        /// <summary>
        /// Which fabric this state belongs to: "a" (gateway) or "b" (cloud).
        /// </summary>
        [Required]
        [MaxLength(1)]
        public string Fabric { get; set; } = "a";
    }
}
