/*
 * Entity for a note on an order. It holds a typed, unbounded body, the creator's email, an
 * internal-only flag, a creation time set at construction and an optional external id.
 */
using DataModels.Enums;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace DataModels.EntityModels.Commercial;

public class OrderNote
{
    public Guid Id { get; set; }

    public Guid OrderId { get; set; }

    [ForeignKey(nameof(OrderId))]
    public virtual Order? Order { get; set; }

    public OrderNoteType NoteType { get; set; }

    public DateTime CreatedAtUtc { get; set; } = DateTime.UtcNow;

    public bool InternalOnly { get; set; }

    [Required]
    [MaxLength(256)]
    public string CreatedByEmail { get; set; } = string.Empty;

    [Required]
    [Column(TypeName = "nvarchar(max)")]
    public string Body { get; set; } = string.Empty;

    [MaxLength(100)]
    public string? ExternalId { get; set; }
}
