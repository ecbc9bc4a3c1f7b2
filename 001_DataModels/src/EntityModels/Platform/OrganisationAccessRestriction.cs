using System.ComponentModel.DataAnnotations;
using DataModels.EntityModels.Commercial;
using DataModels.EntityModels.Platform;

namespace DataModels.EntityModels.Platform
{
    /// <summary>
    /// Defines access restrictions for an organisation's users beyond their assigned roles/access profiles.
    /// Allows administrators to restrict roles or disable cross-organisation access for specific customers.
    /// </summary>
    public class OrganisationAccessRestriction
    {
        /// <summary>
        /// Primary key. Which optional field applies depends on RestrictionType: RestrictedRoleId
        /// goes with the RestrictedRole type and TargetOrganisationId with
        /// SpecificOrganisationOnly. The model does not enforce that pairing, so the writer must
        /// fill the field that matches the type. CreatedAtUtc is set when the object is
        /// constructed; ModifiedAtUtc stays null until the first edit.
        /// </summary>
        public Guid Id { get; set; }
        
        /// <summary>
        /// The organisation this restriction applies to
        /// </summary>
        public Guid OrganisationId { get; set; }
        
        /// <summary>
        /// The organisation entity
        /// </summary>
        public virtual Organisation Organisation { get; set; } = null!;
        
        /// <summary>
        /// The type of restriction being applied
        /// </summary>
        public AccessRestrictionType RestrictionType { get; set; }
        
        /// <summary>
        /// The role that is restricted (only populated for RestrictedRole type)
        /// </summary>
        public string? RestrictedRoleId { get; set; }
        
        /// <summary>
        /// The restricted role entity
        /// </summary>
        public virtual ApplicationRole? RestrictedRole { get; set; }
        
        /// <summary>
        /// The organisation that access is restricted to (only populated for SpecificOrganisationOnly type)
        /// </summary>
        public Guid? TargetOrganisationId { get; set; }
        
        /// <summary>
        /// The target organisation entity
        /// </summary>
        public virtual Organisation? TargetOrganisation { get; set; }
        
        /// <summary>
        /// When the restriction was created (UTC)
        /// </summary>
        public DateTime CreatedAtUtc { get; set; } = DateTime.UtcNow;
        
        /// <summary>
        /// When the restriction was last modified (UTC)
        /// </summary>
        public DateTime? ModifiedAtUtc { get; set; }
        
        /// <summary>
        /// User who created this restriction
        /// </summary>
        public string? CreatedByUserId { get; set; }
        
        /// <summary>
        /// User who last modified this restriction
        /// </summary>
        public string? ModifiedByUserId { get; set; }
        
        /// <summary>
        /// Optional reason/justification for this restriction
        /// </summary>
        public string? Reason { get; set; }
    }
}
