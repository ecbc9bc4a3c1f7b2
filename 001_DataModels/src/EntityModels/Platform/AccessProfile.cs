using DataModels.Enums;
using DataModels.EntityModels.Commercial;

namespace DataModels.EntityModels.Platform
{
    /// <summary>
    /// Access profile defining which ASP.NET roles a user or organisation has
    /// Provides flexible permission management as alternative to hard-coded role assignment
    /// </summary>
    public class AccessProfile
    {
        /// <summary>
        /// Primary key. A null OrganisationId marks a profile that belongs to no single
        /// organisation. StaffOnly is stored here as a plain flag, so keeping staff-only profiles
        /// away from customer users depends on code that checks it on assignment.
        /// </summary>
        public Guid Id { get; set; }
        
        /// <summary>
        /// Name of the access profile (e.g., "Portal Secondary User Profile", "Partner Profile", "Staff Profile")
        /// </summary>
        public string Name { get; set; } = null!;
        
        /// <summary>
        /// Organisation this profile belongs to (null for system-wide staff profiles)
        /// </summary>
        public Guid? OrganisationId { get; set; }
        
        /// <summary>
        /// Organisation navigation property
        /// </summary>
        public virtual Organisation? Organisation { get; set; }
        
        /// <summary>
        /// Users assigned to this access profile
        /// </summary>
        public virtual ICollection<ApplicationUser> Users { get; set; } = new List<ApplicationUser>();
        
        /// <summary>
        /// ASP.NET Roles assigned to this access profile (Identity roles)
        /// </summary>
        public virtual ICollection<ApplicationRole> ApplicationRoles { get; set; } = new List<ApplicationRole>();
        
        /// <summary>
        /// If true, this is a staff-only profile that cannot be assigned to customer users
        /// </summary>
        public bool StaffOnly { get; set; }
    }
}
