/*
 * Abstract base for orders in every product area. Subtypes such as ConnectivityOrder, SimOrder and
 * VoiceOrder fix ProductArea in their constructors. An order records the customer organisation
 * and, separately, the organisation that owns its integration origin, and orders form a tree
 * through ParentOrderId and ChildOrders. The metadata helpers work only on the in-memory Metadata
 * collection: they see only entries already loaded, and their changes reach the database only when
 * the caller saves.
 */
using DataModels.Enums;

using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace DataModels.EntityModels.Commercial;

public abstract class Order
{
    public Guid Id { get; set; }
    public Guid OrganisationId { get; set; }

    [ForeignKey("OrganisationId")]
    public virtual Organisation Organisation { get; set; }

    /// <summary>
    /// Not nullable, and it may equal OrganisationId or differ from it. IsIntegrationOwnedBy checks
    /// only this field.
    /// </summary>
    public Guid IntegrationOwnerOrganisationId { get; set; }

    [ForeignKey("IntegrationOwnerOrganisationId")]
    public virtual Organisation IntegrationOwnerOrganisation { get; set; }
    
    public Guid? ParentOrderId { get; set; }

    [ForeignKey("ParentOrderId")]
    public virtual Order ParentOrder { get; set; }

    /// <summary>
    /// Pairs ChildOrders with ParentOrder, so the self-reference is mapped as one relationship
    /// rather than two.
    /// </summary>
    [InverseProperty("ParentOrder")]
    public virtual ICollection<Order> ChildOrders { get; set; } = [];

    public ProductArea ProductArea { get; set; }

    [Required]
    [MaxLength(50)]
    public string Reference { get; set; } = string.Empty;

    public OrderStatus Status { get; set; } = OrderStatus.Draft;

    /// <summary>
    /// TotalNrc and TotalMrc keep two decimal places, while AccountTransaction amounts keep four.
    /// </summary>
    [Column(TypeName = "decimal(18, 2)")]
    public decimal TotalNrc { get; set; }

    [Column(TypeName = "decimal(18, 2)")]
    public decimal TotalMrc { get; set; }

    public DateTime CreatedAtUtc { get; set; } = DateTime.UtcNow;
    public DateTime? SubmittedAtUtc { get; set; }
    public DateTime? CompletedAtUtc { get; set; }
    public DateTime? CancelledAtUtc { get; set; }

    public string? CreatedByUserId { get; set; }
    public string? SubmittedByUserId { get; set; }

    public bool IsDeleted { get; set; } = false;
    public DateTime? DeletedAtUtc { get; set; }

    /// <summary>
    /// Defaults to "{}", so a new order holds an empty JSON object rather than an empty string.
    /// </summary>
    [Column(TypeName = "nvarchar(max)")]
    public string OrderDataJson { get; set; } = "{}";

    /// <summary>
    /// Short human-readable summary for list/grid display.
    /// </summary>
    [MaxLength(200)]
    public string? InfoSummary { get; set; }

    /// <summary>
    /// Returns true if the given organisation owns this order's integration origin,
    /// regardless of whether it is the customer organisation.
    /// </summary>
    public bool IsIntegrationOwnedBy(Guid organisationId) => IntegrationOwnerOrganisationId == organisationId;
    
    public virtual ICollection<OrderItem> OrderItems { get; set; } = [];
    public virtual ICollection<OrderJourneyStep> JourneySteps { get; set; } = [];
    public virtual ICollection<OrderEvent> Events { get; set; } = [];
    public virtual ICollection<OrderApproval> Approvals { get; set; } = [];
    public virtual ICollection<OrderMetadata> Metadata { get; set; } = [];
    public virtual ICollection<OrderNote> Notes { get; set; } = [];

    /// <summary>
    /// Returns the Value of the first entry with a matching key, or null when there is none. This
    /// cannot tell a missing key from a null value, so use TryGetMetadata when that matters.
    /// </summary>
    public string? GetMetadata(OrderMetadataKey key)
    {
        var metadata = Metadata.FirstOrDefault(m => m.Key == key);
        return metadata?.Value;
    }
    
    /// <summary>
    /// Sets value from the first matching entry and returns true only when such an entry exists, so
    /// a found entry with a null Value still returns true.
    /// </summary>
    public bool TryGetMetadata(OrderMetadataKey key, out string? value)
    {
        var metadata = Metadata.FirstOrDefault(m => m.Key == key);
        value = metadata?.Value;

        return metadata != null;
    }

    /// <summary>
    /// Upserts by key. An existing entry gets its Value, UpdatedAtUtc and IsInternal overwritten.
    /// Otherwise a new entry is added with CreatedAtUtc and UpdatedAtUtc set to the same instant.
    /// </summary>
    public OrderMetadata SetMetadata(
        OrderMetadataKey key, 
        string value, 
        Guid? setByJourneyStepId = null, 
        string? setByUserEmail = null,
        bool isInternal = false)
    {
        // Only the first entry with the key is updated if there are several.
        var existing = Metadata.FirstOrDefault(m => m.Key == key);
        var now = DateTime.UtcNow;

        if (existing != null)
        {
            existing.Value = value;
            existing.UpdatedAtUtc = now;
            // Always overwritten, so updating an internal entry without passing isInternal: true
            // turns it non-internal.
            existing.IsInternal = isInternal;
            
            // Attribution is replaced only when supplied, so an update without step or email keeps
            // the earlier values.
            if (setByJourneyStepId.HasValue) existing.SetByJourneyStepId = setByJourneyStepId;
            if (setByUserEmail != null) existing.SetByUserEmail = setByUserEmail;
            
            return existing;
        }

        var newMetadata = new OrderMetadata
        {
            OrderId = this.Id,
            Key = key,
            Value = value,
            SetByJourneyStepId = setByJourneyStepId,
            SetByUserEmail = setByUserEmail,
            IsInternal = isInternal,
            CreatedAtUtc = now,
            UpdatedAtUtc = now
        };
            
        Metadata.Add(newMetadata);
            
        return newMetadata;
    }

    /// <summary>
    /// True when any entry has the key, whatever its Value.
    /// </summary>
    public bool HasMetadata(OrderMetadataKey key)
    {
        return Metadata.Any(m => m.Key == key);
    }
}
