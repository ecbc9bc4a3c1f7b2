namespace DataModels.EntityModels.Platform
{
    /// <summary>
    /// Compliance audit record for live call monitoring (listen-in) sessions,
    /// recording who monitored which call, when, in what mode, and for how long.
    /// </summary>
    public class CallMonitoringAudit
    {
        /// <summary>
        /// Primary key. A row is opened when monitoring starts, with StartedAtUtc stamped when the
        /// object is constructed. EndedAtUtc and DurationSeconds stay null until disconnect.
        /// DurationSeconds should equal the whole seconds between start and end, for example 95 for
        /// a 1 minute 35 second listen. DateOnly is not derived here and must be set from
        /// StartedAtUtc. Success defaults to true, so a failure must clear it and set ErrorMessage.
        /// </summary>
        public Guid Id { get; set; }

        /// <summary>
        /// Gets or sets the UUID of the monitored call
        /// </summary>
        [System.ComponentModel.DataAnnotations.Required]
        public Guid CallId { get; set; }

        /// <summary>
        /// Gets or sets the monitor session identifier
        /// </summary>
        [System.ComponentModel.DataAnnotations.Required]
        [System.ComponentModel.DataAnnotations.MaxLength(100)]
        public string SessionId { get; set; } = string.Empty;

        /// <summary>
        /// Gets or sets the ID of the user performing the monitor
        /// </summary>
        [System.ComponentModel.DataAnnotations.MaxLength(450)]
        public string? UserId { get; set; }

        /// <summary>
        /// Gets or sets the denormalized user email (preserved even if user is deleted)
        /// </summary>
        [System.ComponentModel.DataAnnotations.MaxLength(255)]
        public string? UserEmail { get; set; }

        /// <summary>
        /// Gets or sets the denormalized user full name (preserved even if user is deleted)
        /// </summary>
        [System.ComponentModel.DataAnnotations.MaxLength(100)]
        public string? UserFullName { get; set; }

        /// <summary>
        /// Gets or sets the organisation context of the monitor
        /// </summary>
        public Guid? OrganisationId { get; set; }

        /// <summary>
        /// Gets or sets the phone system (PABX) that owns the monitored call
        /// </summary>
        public Guid? PhoneSystemId { get; set; }

        /// <summary>
        /// Gets or sets the listen mode used: AudioOnly or AudioAndVideo
        /// </summary>
        [System.ComponentModel.DataAnnotations.MaxLength(20)]
        public string? MonitorMode { get; set; }

        /// <summary>
        /// Gets or sets when the monitor connected (UTC)
        /// </summary>
        public DateTime StartedAtUtc { get; set; } = DateTime.UtcNow;

        /// <summary>
        /// Gets or sets when the monitor disconnected (UTC), null while active
        /// </summary>
        public DateTime? EndedAtUtc { get; set; }

        /// <summary>
        /// Gets or sets the monitor duration in seconds (populated on disconnect)
        /// </summary>
        public int? DurationSeconds { get; set; }

        /// <summary>
        /// Gets or sets the client IP address of the monitoring agent
        /// </summary>
        [System.ComponentModel.DataAnnotations.MaxLength(50)]
        public string? ClientIpAddress { get; set; }

        /// <summary>
        /// Gets or sets whether the monitor session succeeded
        /// </summary>
        public bool Success { get; set; } = true;

        /// <summary>
        /// Gets or sets the reason the monitor ended (completed, target_hangup, lost_connection, denied_permission, error)
        /// </summary>
        [System.ComponentModel.DataAnnotations.MaxLength(100)]
        public string? DisconnectReason { get; set; }

        /// <summary>
        /// Gets or sets the FreeSwitch UUID tracking this monitor branch
        /// </summary>
        [System.ComponentModel.DataAnnotations.MaxLength(100)]
        public string? FreeSwitchUuid { get; set; }

        /// <summary>
        /// Gets or sets the media/WebRTC server host that carried the monitor stream
        /// </summary>
        [System.ComponentModel.DataAnnotations.MaxLength(255)]
        public string? MediaServerHost { get; set; }

        /// <summary>
        /// Gets or sets the failure detail when Success is false
        /// </summary>
        [System.ComponentModel.DataAnnotations.MaxLength(500)]
        public string? ErrorMessage { get; set; }

        /// <summary>
        /// Gets or sets the date portion for efficient date-based queries
        /// </summary>
        public DateTime DateOnly { get; set; }
    }
}
