using System;

namespace DataModels.DTOs.Sso
{
/// <summary>
    /// Represents a domain from an external SSO provider's tenant
    /// </summary>
    public class SsoDomainInfo
    {
        /// <summary>
        /// The domain ID from the external SSO provider
        /// </summary>
        public String? Id { get; set; }

        /// <summary>
        /// Whether the domain has been verified by the external SSO provider
        /// </summary>
        public Boolean IsVerified { get; set; }

        /// <summary>
        /// Whether this is the primary domain for the external SSO provider
        /// </summary>
        public Boolean IsPrimary { get; set; }

        /// <summary>
        /// The authentication type used with this domain
        /// </summary>
        public String? AuthenticationType { get; set; }

        /// <summary>
        /// Defaults to empty rather than null, unlike Id. An unset name therefore needs a length
        /// check, not a null check.
        /// </summary>
        public String DomainName { get; set; } = string.Empty;
    }
}
