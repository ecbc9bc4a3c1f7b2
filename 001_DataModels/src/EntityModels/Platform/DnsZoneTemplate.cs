/*
 * Models a named DNS zone template tied to one platform region, defaulting to UK, that groups its
 * record templates through RecordTemplates. The other side of that link is the DnsZoneTemplateId
 * foreign key on each record template.
 */
using DataModels.Enums;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace DataModels.EntityModels.Platform
{
    /// <summary>
    /// Represents a DNS zone template that defines common DNS records for domains.
    /// Templates can be applied to domains to quickly provision standard DNS configurations.
    /// </summary>
    public class DnsZoneTemplate
    {
        public Guid Id { get; set; }

        [Required]
        [MaxLength(200)]
        [Display(Name = "Name", Description = "Template name")]
        public string Name { get; set; } = string.Empty;

        [MaxLength(500)]
        [Display(Name = "Description", Description = "Template description")]
        public string? Description { get; set; }

        [Required]
        [Display(Name = "Region", Description = "Platform region this template applies to")]
        public PlatformRegion Region { get; set; } = PlatformRegion.UK;

        /// <summary>
        /// Starts false, so a new template is not picked for new domains unless this is set
        /// explicitly.
        /// </summary>
        [Display(Name = "Default Template", Description = "Use this template by default for new domains")]
        public bool IsDefault { get; set; } = false;

        /// <summary>
        /// Set in UTC when the object is built; the audit user ids and modification time stay null
        /// until assigned.
        /// </summary>
        public DateTime CreatedAtUtc { get; set; } = DateTime.UtcNow;

        public string? CreatedByUserId { get; set; }
        public DateTime? ModifiedAtUtc { get; set; }
        public string? ModifiedByUserId { get; set; }

        // Navigation properties
        public virtual ICollection<DnsRecordTemplate> RecordTemplates { get; set; } = new List<DnsRecordTemplate>();
    }
}
