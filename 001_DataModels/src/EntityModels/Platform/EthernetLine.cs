using DataModels.EntityModels.Commercial;
using DataModels.Enums;
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace DataModels.EntityModels.Platform
{
    /// <summary>
    /// Ethernet Private Line (EPL) service — private, point-to-point connectivity between two sites via a carrier.
    /// </summary>
    public class EthernetLine : Service
    {
        /// <summary>
        /// Service Provider carrier (transport/Metro network operator, e.g. Lumen, Zayo).
        /// Set to null for Sky ESX Interconnect, which requires no carrier service contract.
        /// Sky ESX Interconnects are always Business Ordered (sold automatically); carrier-backed
        /// FTTP circuits are Customer Ordered (requiring a supervisor to finalise the order).
        /// </summary>
        public Guid? CarrierId { get; set; }

        /// <summary>
        /// Null CarrierId is the Sky ESX Interconnect case, which has no carrier contract.
        /// </summary>
        [ForeignKey("CarrierId")]
        public virtual ConnectivityCarrier Carrier { get; set; }

        /// <summary>
        /// The carrier's API integration used to submit circuit orders automatically via lifecycle events.
        /// Determines the ApiType (OpenreachFtth, RoyaltelFibre, LumenApi) and drives provisioning.
        /// Null when no API is configured (non-provisioning environments, manual ordering, or sandbox).
        /// </summary>
        public Guid? CarrierApiIntegrationId { get; set; }

        /// <summary>
        /// Null means orders are not submitted through a carrier API for this line.
        /// </summary>
        [ForeignKey("CarrierApiIntegrationId")]
        public virtual CarrierApiIntegration CarrierApiIntegration { get; set; }

        /// <summary>
        /// Customer-facing organization identifier for the Service Agreement relationship.
        /// This is NOT the carrier's internal customer ID. Used in Openreach CPS ordering (LLU service relationship),
        /// Lumen Control portal (Company Name / Parent Organisation), and other carrier-specific order models.
        /// Only dropdown shows organizations with Supplier/Network contact types.
        /// </summary>
        public Guid? CarrierRelationshipOrganisationId { get; set; }

        [ForeignKey("CarrierRelationshipOrganisationId")]
        public virtual DataModels.EntityModels.Commercial.Organisation CarrierRelationshipOrganisation { get; set; }

        /// <summary>
        /// If true, this circuit terminates off-net (to a third-party location outside the network).
        /// </summary>
        public bool OffNet { get; set; }

        /// <summary>
        /// Circuit classification — Core, PoP Voice, or Data (Layer 2). Used for revenue reporting.
        /// </summary>
        public EthernetCircuitType CircuitType { get; set; }

        /// <summary>
        /// Bearer access size for reporting and billing analysis.
        /// </summary>
        public BearerSize BearerSize { get; set; }

        /// <summary>
        /// CIR in Mbps — used in place of physical speed field.
        /// </summary>
        public int CirMbps { get; set; }

        /// <summary>
        /// Line identifier used by the carrier (e.g. SPL number for Sky ESX Interconnect).
        /// </summary>
        public string LineIdentifier { get; set; } = string.Empty;

        /// <summary>
        /// Company name at the site address for this circuit (site contact company).
        /// </summary>
        [MaxLength(200)]
        public string AddressCompany { get; set; }

        /// <summary>
        /// First line of the site address.
        /// </summary>
        [MaxLength(200)]
        public string AddressLine1 { get; set; }

        /// <summary>
        /// Second line of the site address (optional).
        /// </summary>
        [MaxLength(200)]
        public string AddressLine2 { get; set; }

        /// <summary>
        /// Town or city of the site address.
        /// </summary>
        [MaxLength(100)]
        public string AddressTown { get; set; }

        /// <summary>
        /// County of the site address.
        /// </summary>
        [MaxLength(100)]
        public string AddressCounty { get; set; }

        /// <summary>
        /// Postcode of the site address for this circuit.
        /// </summary>
        [MaxLength(10)]
        public string AddressPostcode { get; set; }

        /// <summary>
        /// Name of the site contact for fault/works notification.
        /// </summary>
        [MaxLength(200)]
        public string SiteContactName { get; set; }

        /// <summary>
        /// Phone number of the site contact for fault/works notification.
        /// </summary>
        [MaxLength(50)]
        public string SiteContactNumber { get; set; }

        /// <summary>
        /// The VRF on the provider's infrastructure for routing this circuit's service traffic.
        /// Set during provider staging. Null until the service arrives at the provider's spoke.
        /// </summary>
        public Guid? VrfId { get; set; }

        /// <summary>
        /// Null until provider staging sets a VRF; routing configuration cannot be generated before
        /// then.
        /// </summary>
        [ForeignKey("VrfId")]
        public virtual Vrf Vrf { get; set; }

        /// <summary>
        /// The NetworkDevice (node) in the provider's infrastructure where this circuit terminates.
        /// Required to route the correct static routes and NAT entries onto provider routers.
        /// </summary>
        public Guid? NetworkDeviceId { get; set; }

        [ForeignKey("NetworkDeviceId")]
        public virtual NetworkDevice NetworkDevice { get; set; }

        /// <summary>
        /// Physical port on the BNGs where this service terminates (e.g. "eth0", "internal", "10ge0-0").
        /// This is the BNG access port, not the carrier NNI port on the Adtran switch.
        /// </summary>
        [MaxLength(100)]
        public string PortName { get; set; }

        /// <summary>
        /// Navigation property to the ConnectivityOrder that provisioned this line.
        /// This is NOT a FK on ConnectivityOrder — it is a nullable FK on EthernetLine.
        /// Breadcrumb navigation: line → order → customer. Null = service not yet ordered from carrier.
        /// ConnectivityOrder serves ALL dispatch queues (Sales, Ethernet, FTTP, SIP, PSTN, DDI)
        /// and is the per-order unit for carrier provisioning progress (CarrierOrderProgress).
        /// CarrierOrder is NOT the per-service progress tracker — it is a CPS-level container only.
        /// </summary>
        public Guid? ConnectivityOrderId { get; set; }

        /// <summary>
        /// The foreign key lives on the line, so one ConnectivityOrder can in principle be
        /// referenced by several lines.
        /// </summary>
        [ForeignKey("ConnectivityOrderId")]
        public virtual ConnectivityOrder ConnectivityOrder { get; set; }

        /// <summary>
        /// Ethernet lines do not have first-month pro-rate billing.
        /// </summary>
        public override bool ProRateFirstMonth => false;

        /// <summary>
        /// Order reference for this Ethernet line.
        /// </summary>
        public string OwnerReference { get; set; } = string.Empty;

        /// <summary>
        /// Provides a detailed description for billing invoices for Ethernet lines.
        /// </summary>
        /// <returns>Description including the owner reference and line identifier if available.</returns>
        public override string GetBillingDescription()
        {
            // Falls back to the inherited Reference when LineIdentifier is empty. For example,
            // OwnerReference "PO77" with LineIdentifier "SPL1" gives "Ethernet - PO77 (SPL1)".
            var identifier = !string.IsNullOrEmpty(LineIdentifier) ? LineIdentifier : Reference;
            if (!string.IsNullOrEmpty(OwnerReference))
                return $"Ethernet - {OwnerReference} ({identifier})";

            return $"Ethernet - {identifier}";
        }

        /// <summary>
        /// Provides a category reference for aggregating Ethernet line charges.
        /// </summary>
        /// <returns>A reference for grouping Ethernet line charges in invoices.</returns>
        public override string GetAggregationReference()
        {
            // One aggregation bucket per line across all periods. For example, the line's Id gives
            // "ethernet_<Id>".
            return $"ethernet_{Id}";
        }

        /// <summary>
        /// Provides a category reference for aggregating Ethernet line charges.
        /// </summary>
        /// <returns>A reference for grouping Ethernet line charges in invoices.</returns>
        public override string GetAggregationReference(DateTime periodStart)
        {
            // Adds the year and month of periodStart, so each calendar month gets its own bucket.
            // For example, a period starting 2024-03-15 gives "ethernet_<Id>_202403".
            return $"ethernet_{Id}_{periodStart:yyyyMM}";
        }

        /// <summary>
        /// Provides the description for the invoice aggregation bucket for Ethernet lines.
        /// </summary>
        /// <returns>A description for the Ethernet line aggregation bucket.</returns>
        public override string GetAggregationDescription()
        {
            return "Ethernet Circuits";
        }

        /// <summary>
        /// Validates that the assigned ServiceProductType is a connectivity product.
        /// </summary>
        /// <returns>True if the assigned ServiceProductType is a connectivity type or not assigned; false otherwise.</returns>
        public override bool ValidateServiceProductType()
        {
            // Passes when no product type is assigned, or when the navigation is not loaded even
            // though the Id is set, so only a loaded non-connectivity type fails.
            if (ServiceProductTypeId.HasValue && ServiceProductType != null && !(ServiceProductType is ConnectivityServiceProductType))
                return false;
            return true;
        }

        // ── NNI Associations (Bidirectional) ──────────────────────────────

        /// <summary>
        /// NNI port trunk configuration for this Ethernet service.
        /// Each association represents one provider router that the Ethernet service routes to/from.
        /// </summary>
        public virtual ICollection<EthernetLineNniAssociation> NniAssociations { get; set; } = new List<EthernetLineNniAssociation>();
    }
}
