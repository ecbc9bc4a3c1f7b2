using System;
using System.ComponentModel.DataAnnotations;

namespace DataModels.EntityModels.Platform
{
    /// <summary>
    /// Represents a device log message template with a unique reference code.
    /// </summary>
    public class DeviceLogDescription
    {
        /// <summary>
        /// ReferenceCode is capped at 10 characters and named as unique in the summary; nothing
        /// here enforces the uniqueness.
        /// </summary>
        public Guid Id { get; set; }

        [Required]
        [MaxLength(10)]
        public string ReferenceCode { get; set; } = string.Empty;

        [Required]
        [MaxLength(200)]
        public string Description { get; set; } = string.Empty;

        public DateTime CreatedAtUtc { get; set; } = DateTime.UtcNow;
        /// <summary>
        /// Unlike most entities here, ModifiedAtUtc is not nullable and starts equal to the
        /// creation time.
        /// </summary>
        public DateTime ModifiedAtUtc { get; set; } = DateTime.UtcNow;
    }
}
