using System;

namespace DataModels.DTOs.Sso
{
/// <summary>
/// Represents a group from an external SSO provider
/// </summary>
    public class SsoGroupInfo
    {
        /// <summary>
        /// The ID of the group from the external SSO provider
        /// </summary>
        public String Id { get; set; } = string.Empty;

        /// <summary>
        /// The display name of the group from the external SSO provider
        /// </summary>
        public String Name { get; set; } = string.Empty;

        /// <summary>
        /// Optional description of the group
        /// </summary>
        public String? Description { get; set; }

        /// <summary>
        /// The number of members in the group (if available)
        /// </summary>
        public Int32? MemberCount { get; set; }

        /// <summary>
        /// The email address associated with the group (if available)
        /// </summary>
        public String? Email { get; set; }
    }
}
