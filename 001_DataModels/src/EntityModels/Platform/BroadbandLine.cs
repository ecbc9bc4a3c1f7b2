using DataModels.EntityModels.Commercial;
using DataModels.Enums;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace DataModels.EntityModels.Platform
{
    /// <summary>
    /// Represents a broadband line with IP address provisioning and CPE routers
    /// Supports FTTP connections with multiple static IPs
    /// </summary>
    public class BroadbandLine : Service
    {
        /// <summary>
        /// Customer-provided line identifier (optional reference number from provider)
        /// </summary>
        public string LineIdentifier { get; set; } = string.Empty;

        /// <summary>
        /// Carrier ID that provides this broadband line
        /// </summary>
        public Guid CarrierId { get; set; }

        /// <summary>
        /// Connectivity carrier that provides this broadband line
        /// </summary>
        [ForeignKey("CarrierId")]
        public virtual ConnectivityCarrier Carrier { get; set; } = null!;

        /// <summary>
        /// Billing reference for the line owner (e.g., Vodafone, BT Business)
        /// This is the reference used by the carrier to identify who owns this line
        /// </summary>
        public string OwnerReference { get; set; } = string.Empty;

        /// <summary>
        /// Address line 1 for service installation
        /// </summary>
        [Required]
        [MaxLength(200)]
        public string AddressLine1 { get; set; } = string.Empty;

        /// <summary>
        /// Address line 2 (optional)
        /// </summary>
        [MaxLength(200)]
        public string? AddressLine2 { get; set; }

        /// <summary>
        /// Town/City for service installation
        /// </summary>
        [Required]
        [MaxLength(100)]
        public string AddressTown { get; set; } = string.Empty;

        /// <summary>
        /// County (optional)
        /// </summary>
        [MaxLength(100)]
        public string? AddressCounty { get; set; }

        /// <summary>
        /// Postcode for service installation
        /// </summary>
        [Required]
        [MaxLength(10)]
        public string AddressPostcode { get; set; } = string.Empty;

        /// <summary>
        /// Company name at the installation address (optional)
        /// </summary>
        [MaxLength(200)]
        public string? AddressCompany { get; set; }

        /// <summary>
        /// Site contact name at the installation address
        /// Used for coordination with carriers regarding engineer visits
        /// </summary>
        [MaxLength(200)]
        public string? SiteContactName { get; set; }

        /// <summary>
        /// Site contact telephone number
        /// Includes extension if applicable (e.g., "020 1234 5678 ext. 105")
        /// </summary>
        [MaxLength(50)]
        public string? SiteContactNumber { get; set; }

        /// <summary>
        /// Carrier API integration used to provision this line automatically (optional).
        /// When null, the line is provisioned manually via the carrier.
        /// </summary>
        public Guid? CarrierApiIntegrationId { get; set; }

        /// <summary>
        /// Carrier API integration used to provision this line automatically (optional)
        /// </summary>
        [ForeignKey("CarrierApiIntegrationId")]
        public virtual CarrierApiIntegration? CarrierApiIntegration { get; set; }

        /// <summary>
        /// Organisation chosen as the supplier relationship for this line.
        /// </summary>
        public Guid SupplierRelationshipOrganisationId { get; set; }

        /// <summary>
        /// Supplier relationship organisation
        /// </summary>
        [ForeignKey("SupplierRelationshipOrganisationId")]
        public virtual Organisation SupplierRelationshipOrganisation { get; set; } = null!;

        /// <summary>
        /// Selected last-mile carrier product (e.g. BT_FTTC, BT_FTTP) for broadband underlay
        /// </summary>
        public Guid? LastMileCarrierProductId { get; set; }

        /// <summary>
        /// Selected last-mile carrier FTTx product (e.g. BT_FTTC, BT_FTTP) for broadband underlay
        /// </summary>
        [ForeignKey("LastMileCarrierProductId")]
        public virtual ConnectivityCarrierFttxProduct? LastMileCarrierProduct { get; set; }

        /// <summary>
        /// True when this line was ordered against an existing line held at the last-mile carrier
        /// (off-net transfer) rather than a fresh install.
        /// </summary>
        public bool OffNet { get; set; } = false;

        /// <summary>
        /// Connectivity order this line was raised against (optional)
        /// </summary>
        public Guid? ConnectivityOrderId { get; set; }

        /// <summary>
        /// Connectivity order navigation property
        /// </summary>
        [ForeignKey("ConnectivityOrderId")]
        public virtual ConnectivityOrder? ConnectivityOrder { get; set; }

        /// <summary>
        /// VRF this broadband line is deployed on
        /// </summary>
        public Guid? VrfId { get; set; }

        /// <summary>
        /// VRF navigation property
        /// </summary>
        [ForeignKey("VrfId")]
        public virtual Vrf? Vrf { get; set; }

        /// <summary>
        /// CPE routers for this line
        /// </summary>
        public virtual ICollection<CpeRouter> CpeRouters { get; set; } = new List<CpeRouter>();

        /// <summary>
        /// NNI associations that reference this line.
        /// </summary>
        public virtual ICollection<BroadbandLineNniAssociation> NniAssociations { get; set; } = new List<BroadbandLineNniAssociation>();

        /// <summary>
        /// Optional username for PPPoE authentication on this line.
        /// </summary>
        public string? AuthenticationUsername { get; set; }

        /// <summary>
        /// Optional password for PPPoE authentication on this line.
        /// </summary>
        public string? AuthenticationPassword { get; set; }

        public override string GetBillingDescription()
        {
            var lineRef = !string.IsNullOrEmpty(LineIdentifier) ? LineIdentifier : Reference;
            return $"Broadband - {lineRef}";
        }

        /// <summary>
        /// Constant key that groups every broadband line together for billing aggregation, with no
        /// period in it.
        /// </summary>
        public override string GetAggregationReference()
        {
            return "broadband";
        }

        /// <summary>
        /// Period-specific key built from the month and year, then lower-cased. Example: a period
        /// starting in March 2025 gives "broadband_mar2025". The month name is formatted with the
        /// current culture, so the key can vary by culture.
        /// </summary>
        public override string GetAggregationReference(DateTime periodStart)
        {
            return $"broadband_{periodStart:MMMyyyy}".ToLowerInvariant();
        }

        public override string GetAggregationDescription()
        {
            return "Broadband Lines";
        }

        /// <summary>
        /// Reports the product type as valid when none is set or when the navigation is not loaded.
        /// It is false only when a loaded product type is not a ConnectivityServiceProductType.
        /// </summary>
        public override bool ValidateServiceProductType()
        {
            // BroadbandLine uses ConnectivityServiceProductType
            // If a product type is set, it should be ConnectivityServiceProductType
            if (ServiceProductTypeId.HasValue && ServiceProductType != null)
            {
                if (!(ServiceProductType is ConnectivityServiceProductType))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Gets all IP allocations for this broadband line.
        /// Ordered by FTTx primary first, then IPv4 before IPv6, then by network address.
        /// </summary>
        public List<IpAllocation> GetIpAllocations()
        {
            // Works on the in-memory collection, so allocations that were not loaded are left out.
            // NetworkAddress is ordered as text, not numerically.
            return IpAllocations
                .OrderBy(ip => ip.AllocationType == IpAllocationType.FttxPrimary ? 0 : 1)
                .ThenBy(ip => ip.IpVersion == IpAddressVersion.IPv4 ? 0 : 1)
                .ThenBy(ip => ip.NetworkAddress)
                .ToList();
        }
    }
}
