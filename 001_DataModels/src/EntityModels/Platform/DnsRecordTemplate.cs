/*
 * Models one DNS record inside a zone template, holding name, type, value and TTL, plus optional
 * priority, weight and port that the display text ties to SRV records. Every record must name its
 * parent zone template through the required foreign key, and DisplayOrder, starting at 0, sets the
 * order in lists.
 */
using DataModels.Enums;
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace DataModels.EntityModels.Platform
{
    /// <summary>
    /// Represents an individual DNS record template within a DNS zone template.
    /// Also used as stored records for a Domain (copied from template at provisioning).
    /// </summary>
    public class DnsRecordTemplate
    {
        public Guid Id { get; set; }

        [Required]
        public Guid DnsZoneTemplateId { get; set; }

        [ForeignKey("DnsZoneTemplateId")]
        public virtual DnsZoneTemplate DnsZoneTemplate { get; set; }

        /// <summary>
        /// The name may contain the {PhoneSystemRef} placeholder, so it is template text, not a
        /// final host name, until something replaces that token.
        /// </summary>
        [Required]
        [MaxLength(255)]
        [Display(Name = "Name", Description = "DNS record name (supports {PhoneSystemRef} placeholder)")]
        public string Name { get; set; } = string.Empty;

        [Required]
        [Display(Name = "Record Type", Description = "DNS record type")]
        public DnsRecordType RecordType { get; set; }

        [Required]
        [MaxLength(1000)]
        [Display(Name = "Value", Description = "DNS record value/target")]
        public string Value { get; set; } = string.Empty;

        /// <summary>
        /// Defaults to 3600 seconds, one hour, when a record is created without its own TTL.
        /// </summary>
        [Display(Name = "TTL (seconds)", Description = "Time to live in seconds")]
        public int TTL { get; set; } = 3600;

        /// <summary>
        /// Nullable, so records other than SRV leave priority, weight and port unset.
        /// </summary>
        [Display(Name = "Priority", Description = "SRV record priority (lower is preferred)")]
        public int? Priority { get; set; }

        [Display(Name = "Weight", Description = "SRV record weight (for load balancing)")]
        public int? Weight { get; set; }

        [Display(Name = "Port", Description = "SRV record port number")]
        public int? Port { get; set; }

        [Display(Name = "Display Order", Description = "Order in which records are displayed")]
        public int DisplayOrder { get; set; } = 0;

        public DateTime CreatedAtUtc { get; set; } = DateTime.UtcNow;

        public string CreatedByUserId { get; set; }
        public DateTime? ModifiedAtUtc { get; set; }
        public string ModifiedByUserId { get; set; }
    }
}
