using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace DataModels.EntityModels.Platform
{
    /// <summary>
    /// Reusable metered Service driven by a registered <c>IMeteredServiceDriver</c>.
    /// Stores no usage volume itself.
    ///
    /// Two driver modes share this entity:
    /// - <c>Consumption</c> (default): driver.Calculate(context) returns the per-service line
    ///   total: typically UnitPrice * usageQty floored by MinimumCharge.
    /// - <c>PlatformCostPassthrough</c>: driver.Calculate(context) returns the platform
    ///   total directly, bypassing UnitPrice and MinimumCharge floors.
    /// </summary>
    public class MeteredService : Service
    {
        /// <summary>
        /// Display label for this service (e.g. "Weblink Redirect Service").
        /// </summary>
        [Required]
        [MaxLength(200)]
        public string Name { get; set; } = string.Empty;

        /// <summary>
        /// Resource key of the unit (e.g. "Sites", "Connections").
        /// Used only in Consumption mode; unused by PlatformCostPassthrough drivers.
        /// </summary>
        [Required]
        [MaxLength(50)]
        public string UnitLabel { get; set; } = string.Empty;

        /// <summary>
        /// FullName of the IMeteredServiceDriver implementation.
        /// </summary>
        [Required]
        [MaxLength(500)]
        public string DriverClass { get; set; } = string.Empty;

        /// <summary>
        /// Optional JSON blob handed to the driver per-line.
        /// </summary>
        public string? ConfigurationJson { get; set; }

        /// <summary>
        /// Price per unit.
        /// Used only in Consumption mode; unused by PlatformCostPassthrough drivers.
        /// </summary>
        [Column(TypeName = "decimal(18,4)")]
        public decimal UnitPrice { get; set; }

        /// <summary>
        /// Minimum monthly charge regardless of unit count. Floors the Consumption-mode total;
        /// not applied to PlatformCostPassthrough totals.
        /// </summary>
        [Column(TypeName = "decimal(18,2)")]
        public decimal MinimumCharge { get; set; }

        /// <summary>
        /// Optional reference to a related service.
        /// </summary>
        public Guid? RelatedServiceId { get; set; }

        /// <summary>
        /// RelatedServiceId is optional and nothing here stops it from pointing back at this
        /// service.
        /// </summary>
        [ForeignKey("RelatedServiceId")]
        public virtual Service? RelatedService { get; set; }

        /// <summary>
        /// First-month pro-rating is on by default for metered services; setting
        /// ProRateFirstMonthOverride to false bills a full first month.
        /// </summary>
        public bool ProRateFirstMonthOverride { get; set; } = true;

        public override bool ProRateFirstMonth => ProRateFirstMonthOverride;

        /// <summary>
        /// The name wins when it is set. Only an empty name falls back to the service Reference,
        /// for example "Metered Service - ABC".
        /// </summary>
        public override string GetBillingDescription()
        {
            if (string.IsNullOrEmpty(Name))
            {
                return $"Metered Service - {Reference}";
            }
            return Name;
        }

        /// <summary>
        /// Each metered service aggregates under its own key built from Id, so two services never
        /// share an invoice aggregation line.
        /// </summary>
        public override string GetAggregationReference() => $"metered_{Id}";

        /// <summary>
        /// The yyyyMM suffix keeps each month apart. A period starting in March 2024 gives
        /// "metered_{Id}_202403", so lines from two periods in the same month would share a key.
        /// </summary>
        public override string GetAggregationReference(DateTime periodStart) => $"metered_{Id}_{periodStart:yyyyMM}";

        public override string GetAggregationDescription() => "Metered Services";
    }
}
