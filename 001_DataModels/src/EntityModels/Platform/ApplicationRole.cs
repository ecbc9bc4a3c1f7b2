using DataModels.Enums;
using Microsoft.AspNetCore.Identity;
using System.Text.Json;

namespace DataModels.EntityModels.Platform
{
    /// <summary>
    /// Role entity extending IdentityRole with service area definitions
    /// Supports service-area filtering for staff roles to limit visibility and capabilities
    /// Customer roles (CustomerAdmin, CustomerUser, etc.) are not limited by service areas
    /// </summary>
    public class ApplicationRole : IdentityRole
    {
        /// <summary>
        /// Description of the role and its purpose
        /// </summary>
        public string? Description { get; set; }
        
        /// <summary>
        /// If true, this is a staff-only role that cannot be assigned to customer users
        /// </summary>
        public bool StaffOnly { get; set; }
        
        /// <summary>
        /// JSON array of service areas this staff role applies to.
        /// Stored as JSON array of integer ServiceArea enum values (e.g., [1, 2]).
        /// </summary>
        public string ServiceAreas { get; set; } = "[]";

        /// <summary>
        /// Scope mode for role service area filtering
        /// </summary>
        public RoleServiceAreaScope ServiceAreaScope { get; set; }
        
        /// <summary>
        /// Access profiles that include this role (for many-to-many relationship)
        /// </summary>
        public virtual ICollection<AccessProfile> AccessProfiles { get; set; } = new List<AccessProfile>();
        
        /// <summary>
        /// Parsed service areas as a read-only list for easier consumption
        /// </summary>
        [System.ComponentModel.DataAnnotations.Schema.NotMapped]
        public IReadOnlyList<ServiceArea> ParsedServiceAreas
        {
            // Never throws and never returns null: every failure path yields an empty list, so
            // callers cannot tell a role with no areas from one whose stored JSON is unreadable.
            get
            {
                // A null, empty or blank string parses as no areas, and skips the deserializer,
                // which would throw on empty input.
                if (string.IsNullOrWhiteSpace(ServiceAreas))
                {
                    return Array.Empty<ServiceArea>();
                }
                
                try
                {
                    // Expects a JSON array of integers. A literal "null" deserializes to null and
                    // falls through to the empty result below.
                    var intValues = JsonSerializer.Deserialize<List<int>>(ServiceAreas);
                    // Integers that are not defined members of ServiceArea are dropped silently
                    // rather than cast. Example: "[1, 2, 99]" yields two areas when 99 is
                    // undefined.
                    IReadOnlyList<ServiceArea>? parsed = intValues?
                        .Where(i => Enum.IsDefined(typeof(ServiceArea), i))
                        .Select(i => (ServiceArea)i)
                        .ToList();
                    return parsed ?? Array.Empty<ServiceArea>();
                }
                catch
                {
                    // Malformed JSON or a non-integer element, such as a string in the array,
                    // lands here and is treated the same as no areas.
                    return Array.Empty<ServiceArea>();
                }
            }
        }
    }
}
