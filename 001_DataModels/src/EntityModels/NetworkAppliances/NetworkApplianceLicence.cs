/*
 * Network appliance licence sold and billed as a Service. It pairs a product with the meter it is
 * measured on and a named band with a maximum. It overrides the Service billing hooks, so its
 * charges carry a description built from the product display name, band and reference, and
 * aggregation references keyed by its Id and optionally by billing month. Instances and activation
 * tokens hang off the licence, with default counts for allowed instances, arrears grace days and
 * fingerprint changes per year.
 */
using System.ComponentModel.DataAnnotations;
using DataModels.EntityModels.Platform;
using DataModels.Enums;

namespace DataModels.EntityModels.NetworkAppliances;

/// <summary>
/// A sellable network appliance licence, billed as a Service.
/// </summary>
public class NetworkApplianceLicence : Service
{
    /// <summary>
    /// Default values for ArrearsGraceDays and AllowedFingerprintChangesPerYear.
    /// </summary>
    public const int DefaultArrearsGraceDays = 14;

    public const int DefaultFingerprintChangesPerYear = 2;

    [Required]
    public NetworkApplianceProduct Product { get; set; }

    [Required]
    public NetworkApplianceMeter Meter { get; set; }

    [Required]
    [MaxLength(50)]
    public string BandName { get; set; } = string.Empty;

    /// <summary>
    /// A value of 0 means unlimited, as IsUnlimited reports.
    /// </summary>
    public int BandMax { get; set; }

    public int AllowedInstances { get; set; } = 1;

    public int ArrearsGraceDays { get; set; } = DefaultArrearsGraceDays;

    public int AllowedFingerprintChangesPerYear { get; set; } = DefaultFingerprintChangesPerYear;

    public NetworkApplianceTelemetryMode TelemetryMode { get; set; } = NetworkApplianceTelemetryMode.Full;

    public virtual ICollection<NetworkApplianceInstance> Instances { get; set; } = new List<NetworkApplianceInstance>();

    public virtual ICollection<NetworkApplianceActivationToken> ActivationTokens { get; set; } = new List<NetworkApplianceActivationToken>();

    /// <summary>
    /// Maps LandaviaBng to Sessions and LandaviaCgn to CgnSubscribers, and throws
    /// ArgumentOutOfRangeException for any other product, so a new product needs a case here. It
    /// does not set Meter itself.
    /// </summary>
    public static NetworkApplianceMeter MeterFor(NetworkApplianceProduct product) => product switch
    {
        NetworkApplianceProduct.LandaviaBng => NetworkApplianceMeter.Sessions,
        NetworkApplianceProduct.LandaviaCgn => NetworkApplianceMeter.CgnSubscribers,
        _ => throw new ArgumentOutOfRangeException(nameof(product), product, "No meter defined for product")
    };

    /// <summary>
    /// BandMax == 0 signals unlimited.
    /// </summary>
    public bool IsUnlimited => BandMax == 0;
    
    /// <summary>
    /// Uses the display name rather than the enum name, so LandaviaBng appears as "LandaviaBNG".
    /// </summary>
    public override string GetBillingDescription() => $"{ProductDisplayName} {BandName} - {Reference}";
    
    /// <summary>
    /// The undated form is networkappliancelicence_ followed by the Id.
    /// </summary>
    public override string GetAggregationReference() => $"networkappliancelicence_{Id}";

    /// <summary>
    /// Appends periodStart as yyyyMM, a four-digit year and two-digit month, so any two period
    /// starts in the same month give the same reference.
    /// </summary>
    public override string GetAggregationReference(DateTime periodStart) => $"networkappliancelicence_{Id}_{periodStart:yyyyMM}";

    public override string GetAggregationDescription() => "Network Appliance Licences";

    /// <summary>
    /// True only when ServiceProductTypeId has a value. It does not check that the referenced type
    /// exists.
    /// </summary>
    public override bool ValidateServiceProductType() => ServiceProductTypeId.HasValue;

    /// <summary>
    /// Display name for the Product.
    /// </summary>
    public string ProductDisplayName => Product switch
    {
        NetworkApplianceProduct.LandaviaBng => "LandaviaBNG",
        NetworkApplianceProduct.LandaviaCgn => "LandaviaCGN",
        _ => Product.ToString()
    };
}
