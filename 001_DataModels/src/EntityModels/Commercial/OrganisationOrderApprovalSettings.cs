/*
 * Per-organisation order approval settings: optional Nrc and Mrc auto-approve ceilings, a timeout
 * defaulting to 5 days, a notification email and rules JSON. They also include a per-product-area
 * approval mode map, which is stored as JSON text and read or written through the unmapped
 * ApprovalModes property.
 */
using DataModels.EntityModels.Platform;
using DataModels.Enums;
using System.ComponentModel.DataAnnotations.Schema;
using System.Text.Json;

namespace DataModels.EntityModels.Commercial;

public class OrganisationOrderApprovalSettings
{
    public Guid Id { get; set; }

    public Guid OrganisationId { get; set; }

    [ForeignKey(nameof(OrganisationId))]
    public virtual Organisation? Organisation { get; set; }

    [Column(TypeName = "decimal(18, 2)")]
    public decimal? AutoApproveMaxNrc { get; set; }

    [Column(TypeName = "decimal(18, 2)")]
    public decimal? AutoApproveMaxMrc { get; set; }

    [Column(TypeName = "nvarchar(max)")]
    public string ApprovalModesJson { get; set; } = "{}";

    public int ApprovalTimeoutDays { get; set; } = 5;

    public string? ApprovalNotificationEmail { get; set; }

    [Column(TypeName = "nvarchar(max)")]
    public string? ApprovalRulesJson { get; set; }

    public DateTime CreatedAtUtc { get; set; } = DateTime.UtcNow;

    public DateTime? ModifiedAtUtc { get; set; }

    /// <summary>
    /// NotMapped, so EF stores only ApprovalModesJson. The getter builds a new dictionary on each
    /// read, so an in-place change to the returned dictionary is lost unless it is assigned back
    /// through the setter.
    /// </summary>
    [NotMapped]
    public Dictionary<ProductArea, ApprovalMode> ApprovalModes
    {
        get
        {
            // Empty, whitespace or "{}" text returns an empty dictionary without parsing, and
            // malformed JSON is caught below and also yields an empty dictionary.
            if (string.IsNullOrWhiteSpace(ApprovalModesJson) || ApprovalModesJson == "{}")
                return new Dictionary<ProductArea, ApprovalMode>();
            try
            {
                return JsonSerializer.Deserialize<Dictionary<ProductArea, ApprovalMode>>(ApprovalModesJson)
                    ?? new Dictionary<ProductArea, ApprovalMode>();
            }
            catch
            {
                return new Dictionary<ProductArea, ApprovalMode>();
            }
        }
        set
        {
            // Replaces the whole JSON text. Assigning null stores "null", which the getter parses
            // to null and the ?? fallback turns into an empty dictionary.
            ApprovalModesJson = JsonSerializer.Serialize(value);
        }
    }
}
