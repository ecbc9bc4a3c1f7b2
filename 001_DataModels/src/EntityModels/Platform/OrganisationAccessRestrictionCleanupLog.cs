using System.ComponentModel.DataAnnotations;
using DataModels.EntityModels.Commercial;
using DataModels.EntityModels.Platform;

namespace DataModels.EntityModels.Platform
{
    /// <summary>
    /// Audit log for one-time cleanup operations that remove restricted roles from access profiles and users
    /// </summary>
    public class OrganisationAccessRestrictionCleanupLog
    {
        /// <summary>
        /// Primary key. Each row records one role removed under one restriction. AccessProfileId is
        /// null when the change was not made to a profile. UsersAffected is stored separately from
        /// AffectedUserIds, so a writer must keep the count equal to the number of comma-separated
        /// IDs. Example: "a,b,c" goes with 3.
        /// </summary>
        public Guid Id { get; set; }
        
        /// <summary>
        /// The restriction that triggered this cleanup
        /// </summary>
        public Guid RestrictionId { get; set; }
        
        /// <summary>
        /// The restriction entity
        /// </summary>
        public virtual OrganisationAccessRestriction Restriction { get; set; } = null!;
        
        /// <summary>
        /// The organisation whose users were affected by this cleanup
        /// </summary>
        public Guid AffectedOrganisationId { get; set; }
        
        /// <summary>
        /// The organisation entity that was affected
        /// </summary>
        public virtual Organisation AffectedOrganisation { get; set; } = null!;
        
        /// <summary>
        /// The access profile that was modified (if applicable)
        /// </summary>
        public Guid? AccessProfileId { get; set; }
        
        /// <summary>
        /// The access profile entity that was modified
        /// </summary>
        public virtual AccessProfile? AccessProfile { get; set; }
        
        /// <summary>
        /// The role that was removed
        /// </summary>
        public string RemovedRoleId { get; set; } = null!;
        
        /// <summary>
        /// The role entity that was removed
        /// </summary>
        public virtual ApplicationRole RemovedRole { get; set; } = null!;
        
        /// <summary>
        /// Number of users affected by this removal
        /// </summary>
        public int UsersAffected { get; set; }
        
        /// <summary>
        /// Comma-separated list of affected user IDs (for audit trail)
        /// </summary>
        public string? AffectedUserIds { get; set; }
        
        /// <summary>
        /// When this cleanup was performed (UTC)
        /// </summary>
        public DateTime CreatedAtUtc { get; set; } = DateTime.UtcNow;
        
        /// <summary>
        /// User who initiated this cleanup (typically the administrator applying the restriction)
        /// </summary>
        public string? CreatedByUserId { get; set; }
        
        /// <summary>
        /// The action performed
        /// </summary>
        public CleanupActionType ActionType { get; set; }
        
        /// <summary>
        /// Description of what was changed
        /// </summary>
        public string? ActionDescription { get; set; }
    }
}
