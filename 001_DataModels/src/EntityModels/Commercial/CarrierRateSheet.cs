/*
 * Records one uploaded rate sheet for a Carrier, with its CarrierRateEntry rows, the file name,
 * the upload time and an active flag.
 */
namespace DataModels.EntityModels.Commercial;

public class CarrierRateSheet
{
    public Guid Id { get; set; }

    public Guid CarrierId { get; set; }
    public virtual DataModels.EntityModels.Platform.Carrier Carrier { get; set; } = null!;

    public string? Filename { get; set; }
    /// <summary>
    /// Stored separately from Entries, and this class does not keep the two in step.
    /// </summary>
    public int EntryCount { get; set; }
    public DateTime UploadedAtUtc { get; set; } = DateTime.UtcNow;
    public bool IsActive { get; set; } = true;

    public virtual ICollection<CarrierRateEntry> Entries { get; set; } = new List<CarrierRateEntry>();
}
