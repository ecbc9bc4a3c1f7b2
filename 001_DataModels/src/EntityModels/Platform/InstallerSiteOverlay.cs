using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using DataModels.EntityModels.Commercial;

namespace DataModels.EntityModels.Platform
{
    /// <summary>
    /// Cross-org write overlay: stores private notes and contact fields
    /// for a site owned by another org, editable by an installer org assigned to it.
    /// </summary>
    public class InstallerSiteOverlay
    {
        /// <summary>
        /// One overlay row holds one installer organisation's private fields for one site, so the
        /// site owner's own record is never written to by the installer.
        /// </summary>
        [Key]
        public Guid Id { get; set; }

        [Required]
        public Guid SiteId { get; set; }

        [ForeignKey(nameof(SiteId))]
        public virtual Site Site { get; set; }

        [Required]
        public Guid InstallerOrgId { get; set; }

        [ForeignKey(nameof(InstallerOrgId))]
        public virtual Organisation InstallerOrg { get; set; }

        [MaxLength(2000)]
        public string? PrivateNotes { get; set; }

        [MaxLength(200)]
        public string? PrimaryContactName { get; set; }

        [MaxLength(100)]
        public string? PrimaryContactEmail { get; set; }

        [MaxLength(50)]
        public string? PrimaryContactPhone { get; set; }

        public DateTime CreatedAtUtc { get; set; } = DateTime.UtcNow;

        /// <summary>
        /// The user ID fields have no length limit, unlike most strings here, so they map to an
        /// unbounded column.
        /// </summary>
        public string? CreatedByUserId { get; set; }

        public DateTime? ModifiedAtUtc { get; set; }

        public string? ModifiedByUserId { get; set; }
    }
}
