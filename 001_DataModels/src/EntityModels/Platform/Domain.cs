/*
 * Models a domain name served in a platform region, with optional Azure DNS management and an
 * optional owning organisation, linked to the phone systems and single lines that use it. Status,
 * verification time and the last Azure sync time, outcome and message record its state, while
 * IsDeleted and DeletedAtUtc mark soft deletion instead of removing the row.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Collections.Generic;
using DataModels.Enums;
using DataModels.EntityModels.Platform.CallingPoints;
using System;
using DataModels.EntityModels.Commercial;

namespace DataModels.EntityModels.Platform
{
    /// <summary>
    /// Represents a domain name with Azure DNS integration for managing phone system domains.
    /// </summary>
    public class Domain
    {
        public Guid Id { get; set; }

        [Required]
        [MaxLength(255)]
        [Display(Name = "Domain Name", Description = "Fully qualified domain name (e.g., pbx.voice.example)")]
        public string DomainName { get; set; } = string.Empty;

        /// <summary>
        /// Per its display description, null means the zone takes the domain name; the property
        /// itself only stores what is set.
        /// </summary>
        [MaxLength(500)]
        [Display(Name = "Azure DNS Zone Name", Description = "Azure DNS zone name (defaults to domain name if not specified)")]
        public string? AzureDnsZoneName { get; set; }

        [Required]
        [Display(Name = "Platform Region", Description = "Geographic region for this domain")]
        public PlatformRegion Region { get; set; } = PlatformRegion.UK;

        [Display(Name = "Azure DNS Managed", Description = "Automatically manage DNS records in Azure")]
        public bool IsAzureDnsManaged { get; set; } = true;

        [Display(Name = "Active")]
        public bool IsActive { get; set; } = true;

        /// <summary>
        /// Null makes the domain global and open to every organisation; a value ties it to that
        /// owner through OwnerOrganisation.
        /// </summary>
        [Display(Name = "Owner Organisation", Description = "Leave empty for global domain available to all organisations")]
        public Guid? OwnerOrganisationId { get; set; }

        [ForeignKey("OwnerOrganisationId")]
        public virtual Organisation? OwnerOrganisation { get; set; }

        [Display(Name = "Status")]
        public DomainStatus Status { get; set; } = DomainStatus.Active;

        [Display(Name = "Verified At")]
        public DateTime? VerifiedAtUtc { get; set; }

        [Display(Name = "Last Azure Sync")]
        public DateTime? LastAzureSyncAtUtc { get; set; }

        /// <summary>
        /// A nullable bool gives three states: null until a sync result is recorded, then true or
        /// false for the last outcome, with LastAzureSyncMessage holding up to 1000 characters of
        /// detail.
        /// </summary>
        public bool? LastAzureSyncSuccess { get; set; }

        [MaxLength(1000)]
        public string? LastAzureSyncMessage { get; set; }

        public DateTime CreatedAtUtc { get; set; } = DateTime.UtcNow;

        public string? CreatedByUserId { get; set; }
        public DateTime? ModifiedAtUtc { get; set; }
        public string? ModifiedByUserId { get; set; }
        public bool IsDeleted { get; set; }
        public DateTime? DeletedAtUtc { get; set; }

        // Navigation properties
        public virtual ICollection<PhoneSystem> PhoneSystems { get; set; } = new List<PhoneSystem>();
        public virtual ICollection<SingleLine> SingleLines { get; set; } = new List<SingleLine>();
    }
}
