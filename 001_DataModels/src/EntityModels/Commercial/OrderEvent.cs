/*
 * Entity for one timeline entry on an order. It holds a typed, titled event with optional links to
 * the triggering user, a carrier and a journey step, plus a free-form data payload and flags for
 * customer visibility and system origin.
 */
using DataModels.EntityModels.Platform;
using DataModels.Enums;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace DataModels.EntityModels.Commercial;

public class OrderEvent
{
    public Guid Id { get; set; }

    public Guid OrderId { get; set; }

    [ForeignKey(nameof(OrderId))]
    public virtual Order? Order { get; set; }

    public DateTime OccurredAtUtc { get; set; } = DateTime.UtcNow;

    public OrderEventType EventType { get; set; }

    [Required]
    [MaxLength(200)]
    public string Title { get; set; } = string.Empty;

    public OrderEventSource Source { get; set; }

    public string? TriggeredByUserId { get; set; }

    [ForeignKey(nameof(TriggeredByUserId))]
    public virtual ApplicationUser? TriggeredByUser { get; set; }

    public Guid? CarrierId { get; set; }

    [ForeignKey(nameof(CarrierId))]
    public virtual Carrier? Carrier { get; set; }

    [MaxLength(2000)]
    public string? Description { get; set; }

    /// <summary>
    /// Stored as unbounded nvarchar text; nothing in this class parses or checks it as JSON.
    /// </summary>
    [Column(TypeName = "nvarchar(max)")]
    public string? EventDataJson { get; set; }

    public Guid? JourneyStepId { get; set; }

    [ForeignKey(nameof(JourneyStepId))]
    public virtual OrderJourneyStep? JourneyStep { get; set; }

    /// <summary>
    /// Defaults to false, so an event is not marked customer-visible unless this is set.
    /// </summary>
    public bool IsVisibleToCustomer { get; set; }

    public bool IsSystemGenerated { get; set; }
}
