using DataModels.DTOs.Supervisor;
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace DataModels.EntityModels.Platform
{
    /// <summary>
    /// Links a portal user to a supervisor device and records feature permissions for that device.
    /// A user may have multiple assignments — one per device (e.g. can dial from Reception extension and watch Parade board).
    /// </summary>
    public class DeviceUserAssignment
    {
        [Key]
        public Guid Id { get; set; }

        [Required]
        public Guid DeviceId { get; set; }
        [ForeignKey("DeviceId")]
        public virtual SupervisorDevice Device { get; set; }

        /// <summary>
        /// 450 characters matches the usual length of an identity user key, and UserId is the
        /// foreign key to ApplicationUser.
        /// </summary>
        [Required]
        [MaxLength(450)]
        public string UserId { get; set; } = string.Empty;

        [ForeignKey("UserId")]
        public virtual DataModels.EntityModels.Platform.ApplicationUser User { get; set; }

        /// <summary>
        /// Feature permissions for this user on this device.
        /// </summary>
        public long FeatureFlags { get; set; }

        /// <summary>
        /// Not stored: it reinterprets the persisted long as DeviceFeatureFlags, so queries must
        /// filter on FeatureFlags.
        /// </summary>
        [NotMapped]
        public DeviceFeatureFlags Features
        {
            // A plain cast with no checking, so bits that no DeviceFeatureFlags member defines
            // pass through unchanged in both directions.
            get => (DeviceFeatureFlags)FeatureFlags;
            set => FeatureFlags = (long)value;
        }

        public bool IsActive { get; set; } = true;

        public DateTime CreatedAtUtc { get; set; } = DateTime.UtcNow;
        public string CreatedByUserId { get; set; }

        public DateTime? ModifiedAtUtc { get; set; }
        public string ModifiedByUserId { get; set; }
    }
}
