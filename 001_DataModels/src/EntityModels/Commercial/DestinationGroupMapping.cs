/*
 * Maps one number prefix, stored as varchar(20), to a DestinationGroup. Many mappings can point at
 * the same group.
 */
using System.ComponentModel.DataAnnotations.Schema;

namespace DataModels.EntityModels.Commercial;

public class DestinationGroupMapping
{
    public Guid Id { get; set; }

    public Guid DestinationGroupId { get; set; }
    public virtual DestinationGroup DestinationGroup { get; set; } = null!;

    // Prefix string matched against phone numbers
    [Column(TypeName = "varchar(20)")]
    public string Prefix { get; set; } = string.Empty;
}
