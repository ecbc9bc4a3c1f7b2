using DataModels.EntityModels.Commercial;
using System;
using System.ComponentModel.DataAnnotations;

namespace DataModels.EntityModels.Platform
{
    /// <summary>
    /// Represents a customer-owned SIP trunk that can be called via VCP dialplan.
    /// SIP credentials, IP, or client certificate are stored for authentication END-TO-END.
    /// </summary>
    public class CustomerSipTrunk
    {
        /// <summary>
        /// Which credential fields are read depends on AuthMode: username and password,
        /// TrustedSourceIp, or the client certificate.
        /// </summary>
        public Guid Id { get; set; }

        [Required]
        [MaxLength(200)]
        public string Name { get; set; } = string.Empty;

        public bool IsActive { get; set; } = true;

        // Organisation ownership
        public Guid OrganisationId { get; set; }
        public virtual Organisation Organisation { get; set; }

        // SIP Host/Port
        [Required]
        public string SipHost { get; set; } = string.Empty;

        /// <summary>
        /// 5060 is the standard SIP port for UDP and TCP. A trunk set to TLS usually needs its port
        /// changed to match.
        /// </summary>
        public int SipPort { get; set; } = 5060;

        public SipTransportProtocol TransportProtocol { get; set; } = SipTransportProtocol.UDP;

        // Authentication (mutually exclusive modes)
        public SipAuthMode AuthMode { get; set; } = SipAuthMode.UsernamePassword;

        // Username/Password credentials
        public string SipUsername { get; set; }
        /// <summary>
        /// Stored as a plain string property alongside the username; this model applies no encoding
        /// to it.
        /// </summary>
        public string SipPassword { get; set; }

        // IP ACL (comma-separated trusted source IPs)
        public string TrustedSourceIp { get; set; }

        // Client Certificate (mTLS)
        public Guid? ClientCertificateCredentialId { get; set; }
        public virtual X509CertificateCredential ClientCertificateCredential { get; set; }

        // URI format: "e164", "number@host", "1076#number@host"
        public SipUriFormat UriFormat { get; set; } = SipUriFormat.NumberAtHost;

        // URI template: e.g. "{pilot}#{dialednumber}"
        public string UriTemplate { get; set; }

        // Additive custom headers as JSON: {"X-Customer-Header": "Value"}
        public string CustomSipHeaders { get; set; }

        // Priority — lower number = higher failover priority
        public int Priority { get; set; } = 100;

        // Pool capacity — max concurrent calls (null = unlimited)
        public int? MaxConcurrentCalls { get; set; }

        /// <summary>
        /// IsDeleted is a soft-delete flag with no matching deletion timestamp on this entity.
        /// </summary>
        public DateTime CreatedAtUtc { get; set; } = DateTime.UtcNow;
        public DateTime? ModifiedAtUtc { get; set; }
        public bool IsDeleted { get; set; }

        // Trunk Group: Required — every trunk must belong to a trunk group
        public Guid TrunkGroupId { get; set; }
        /// <summary>
        /// The foreign key is a non-nullable Guid, so a trunk cannot be saved without a TrunkGroup.
        /// </summary>
        public virtual TrunkGroup TrunkGroup { get; set; }
    }
}
