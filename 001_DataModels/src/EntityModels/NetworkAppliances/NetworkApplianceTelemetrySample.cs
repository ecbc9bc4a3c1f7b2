/*
 * Stores one telemetry sample for a NetworkApplianceInstance: the metered count, the peak count
 * and optional software version, throughput high-water marks, data-plane saturation peak and a raw
 * JSON payload.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace DataModels.EntityModels.NetworkAppliances;

/// <summary>
/// One persisted agent telemetry sample for a network appliance instance.
/// </summary>
public class NetworkApplianceTelemetrySample
{
    [Key]
    public Guid Id { get; set; }

    public Guid NetworkApplianceInstanceId { get; set; }
    [ForeignKey("NetworkApplianceInstanceId")]
    public virtual NetworkApplianceInstance NetworkApplianceInstance { get; set; } = null!;

    /// <summary>
    /// Defaults to the UTC time the object is constructed unless the caller assigns it.
    /// </summary>
    public DateTime SampledAtUtc { get; set; } = DateTime.UtcNow;

    /// <summary>
    /// MeteredCount and PeakMeteredCount are long, so counts above the int range fit.
    /// </summary>
    public long MeteredCount { get; set; }
    
    public long PeakMeteredCount { get; set; }
    
    [MaxLength(50)]
    public string? SoftwareVersion { get; set; }

    /// <summary>
    /// Raw JSON with no length limit or column type attribute, and not parsed by this class.
    /// </summary>
    public string? OptionalPayloadJson { get; set; }

    /// <summary>
    /// The high-water marks and saturation peak are nullable, so a sample without them stores null
    /// rather than zero.
    /// </summary>
    public long? ThroughputHighWaterUpBps { get; set; }

    public long? ThroughputHighWaterDownBps { get; set; }

    public int? DpSaturationPctPeak { get; set; }
}
