/*
 * Row shape of cached portal contacts, keyed on Id, with Number, PhoneSystemId and LastSynced
 * indexed in LocalDbContext.
 */
namespace Softphone.Shared.Data.Entities;

/// <summary>A portal contact cached locally (table "Contacts").</summary>
public class CachedContact
{
    public Guid Id { get; set; }
    public string DisplayName { get; set; } = string.Empty;
    public string Number { get; set; } = string.Empty;
    public string? Extension { get; set; }
    public string? Email { get; set; }
    public Guid PhoneSystemId { get; set; }
    public string Reference { get; set; } = string.Empty;
    public DateTime LastSynced { get; set; }
}
