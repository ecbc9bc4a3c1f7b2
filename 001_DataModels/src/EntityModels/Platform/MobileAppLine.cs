using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using DataModels.EntityModels.Commercial;
using DataModels.EntityModels.Platform.CallingPoints;

namespace DataModels.EntityModels.Platform
{
    /// <summary>
    /// Represents an independent SIP authentication identity for mobile app lines.
    /// Separate from PhoneNumbers - this is purely for SIP authentication and display purposes.
    /// </summary>
    public class MobileAppLine
    {
        /// <summary>
        /// One extension may own several of these lines, and each is linked to devices through
        /// MobileDeviceLine and not directly.
        /// </summary>
        public Guid Id { get; set; }

        /// <summary>
        /// Foreign key to the CallingPoint this line belongs to.
        /// </summary>
        public Guid ExtensionId { get; set; }
        /// <summary>
        /// The foreign key is named ExtensionId while its summary calls it a CallingPoint link, so
        /// the name cannot be changed without a schema migration.
        /// </summary>
        public virtual Extension Extension { get; set; }  // Legacy nav name kept for migration compat

        /// <summary>SIP authentication username.</summary>
        [Required]
        [MaxLength(100)]
        public string SipUsername { get; set; }

        /// <summary>SIP authentication password.</summary>
        [Required]
        [MaxLength(500)]
        public string SipPassword { get; set; }

        /// <summary>SIP domain/realm (e.g., sip.example).</summary>
        [Required]
        [MaxLength(255)]
        public string SipDomain { get; set; }

        /// <summary>SIP proxy hostname (optional).</summary>
        [MaxLength(50)]
        public string? SipProxy { get; set; }

        /// <summary>SIP port (optional).</summary>
        public int? SipPort { get; set; }

        /// <summary>Display name shown in caller ID (e.g., "Sales Line 1", "Support Hotline").</summary>
        [MaxLength(100)]
        public string? DisplayName { get; set; }

        /// <summary>Outbound caller ID number (optional, may differ from SipUsername).</summary>
        [MaxLength(20)]
        public string? DisplayNumber { get; set; }

        /// <summary>Organisation that owns this line (denormalised for query performance).</summary>
        public Guid OrganisationId { get; set; }
        /// <summary>
        /// OrganisationId is copied here and not derived from the extension, so it must be updated
        /// by hand if the extension moves to another organisation.
        /// </summary>
        public virtual Organisation Organisation { get; set; }

        /// <summary>Timestamp of most recent device registration using this line.</summary>
        public DateTime? LastRegistrationUtc { get; set; }

        /// <summary>Last time SIP credentials were rotated.</summary>
        public DateTime? CredentialsRotatedUtc { get; set; }

        /// <summary>Security counter - incremented on each failed auth attempt.</summary>
        public int FailedAuthAttempts { get; set; } = 0;

        /// <summary>Security lockout - if set, authentication is blocked until this time.</summary>
        public DateTime? LockedUntilUtc { get; set; }

        /// <summary>Whether this line is active and can authenticate SIP connections.</summary>
        public bool IsActive { get; set; } = true;

        /// <summary>Timestamp when this line was created.</summary>
        public DateTime CreatedAtUtc { get; set; } = DateTime.UtcNow;

        /// <summary>Navigation property: devices assigned to this line.</summary>
        public virtual ICollection<MobileDeviceLine> DeviceLines { get; set; } = new List<MobileDeviceLine>();
    }
}
