/*
 * Key-value entity mapped to the OrderMetadata table. It attaches one enum-keyed string value to
 * an order, together with the journey step or user email that set it, an internal flag, and
 * created and updated times.
 */
using DataModels.Enums;
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace DataModels.EntityModels.Commercial;

[Table("OrderMetadata")]
public class OrderMetadata
{
    [Key]
    public Guid Id { get; set; }

    [Required]
    public Guid OrderId { get; set; }

    [ForeignKey(nameof(OrderId))]
    public virtual Order? Order { get; set; }

    [Required]
    public OrderMetadataKey Key { get; set; }

    [Required]
    [MaxLength(2000)]
    public string Value { get; set; } = string.Empty;

    public Guid? SetByJourneyStepId { get; set; }

    [ForeignKey(nameof(SetByJourneyStepId))]
    public virtual OrderJourneyStep? SetByJourneyStep { get; set; }

    [MaxLength(450)]
    public string? SetByUserEmail { get; set; }

    [Required]
    public bool IsInternal { get; set; }

    /// <summary>
    /// Unlike the other order entities shown, neither timestamp has a default, so a new instance
    /// holds DateTime.MinValue until the caller sets it.
    /// </summary>
    [Required]
    public DateTime CreatedAtUtc { get; set; }

    [Required]
    public DateTime UpdatedAtUtc { get; set; }
}
