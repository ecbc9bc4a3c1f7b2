/*
 * Entity for one approval request on an order, addressed to an approver organisation at a numbered
 * level with an approval type and a description. The response time, escalation time, approving
 * user and response notes are nullable, so they stay empty until set.
 */
using DataModels.EntityModels.Platform;
using DataModels.Enums;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace DataModels.EntityModels.Commercial;

public class OrderApproval
{
    public Guid Id { get; set; }

    public Guid OrderId { get; set; }

    [ForeignKey(nameof(OrderId))]
    public virtual Order? Order { get; set; }

    public Guid ApproverOrganisationId { get; set; }

    [ForeignKey(nameof(ApproverOrganisationId))]
    public virtual Organisation? ApproverOrganisation { get; set; }

    public int ApprovalLevel { get; set; }

    public ApprovalType ApprovalType { get; set; }

    /// <summary>
    /// New instances start as Pending; rows loaded from the database take their stored status
    /// instead.
    /// </summary>
    public ApprovalStatus Status { get; set; } = ApprovalStatus.Pending;

    public bool WasAutoApproved { get; set; }

    [MaxLength(500)]
    public string? AutoApprovalReason { get; set; }

    /// <summary>
    /// Stamped with the UTC time when the object is constructed, not when the row is saved.
    /// </summary>
    public DateTime RequestedAtUtc { get; set; } = DateTime.UtcNow;

    public DateTime? RespondedAtUtc { get; set; }

    public DateTime? EscalatedAtUtc { get; set; }

    public string? ApprovedByUserId { get; set; }

    [ForeignKey(nameof(ApprovedByUserId))]
    public virtual ApplicationUser? ApprovedByUser { get; set; }

    [MaxLength(2000)]
    public string? ResponseNotes { get; set; }

    [Required]
    [MaxLength(500)]
    public string Description { get; set; } = string.Empty;
}
