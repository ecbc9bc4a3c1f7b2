/*
 * Join entity linking one order item to one sim, with the UTC assignment time set at construction
 * and optional notes.
 */
using DataModels.EntityModels.Platform;
using System;
using System.ComponentModel.DataAnnotations.Schema;

namespace DataModels.EntityModels.Commercial;

public class OrderItemSim
{
    public Guid Id { get; set; }

    public Guid OrderItemId { get; set; }

    [ForeignKey(nameof(OrderItemId))]
    public virtual OrderItem? OrderItem { get; set; }

    public Guid SimId { get; set; }

    [ForeignKey(nameof(SimId))]
    public virtual Sim? Sim { get; set; }

    public DateTime AssignedAtUtc { get; set; } = DateTime.UtcNow;

    public string? Notes { get; set; }

}
