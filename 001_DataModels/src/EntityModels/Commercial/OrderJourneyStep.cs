/*
 * Entity for one numbered step in an order's processing, optionally tied to a single order item
 * and carrier. Its status starts Pending, and it records completion details, result JSON or an
 * error message, and the order events attached to it.
 */
using DataModels.Enums;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace DataModels.EntityModels.Commercial;
public class OrderJourneyStep
{
    public Guid Id { get; set; }

    public Guid OrderId { get; set; }

    [ForeignKey(nameof(OrderId))]
    public virtual Order? Order { get; set; }

    public Guid? OrderItemId { get; set; }

    [ForeignKey(nameof(OrderItemId))]
    public virtual OrderItem? OrderItem { get; set; }

    public int StepSequence { get; set; }

    [Required]
    [MaxLength(100)]
    public string StepType { get; set; } = string.Empty;

    public JourneyStepStatus Status { get; set; } = JourneyStepStatus.Pending;

    public bool IsAutomated { get; set; }

    public Guid? CarrierId { get; set; }

    public CarrierApiType? ApiType { get; set; }

    public DateTime? CompletedAtUtc { get; set; }

    [MaxLength(450)]
    public string? CompletedByUserEmail { get; set; }

    [Column(TypeName = "nvarchar(max)")]
    public string? ResultDataJson { get; set; }

    [MaxLength(1000)]
    public string? ErrorMessage { get; set; }

    /// <summary>
    /// Initialised to an empty list, so events can be added to a new step without a null check.
    /// </summary>
    public virtual ICollection<OrderEvent> Events { get; set; } = new List<OrderEvent>();

    public DateTime CreatedAtUtc { get; set; } = DateTime.UtcNow;
}
