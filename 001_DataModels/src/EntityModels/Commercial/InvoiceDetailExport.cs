/*
 * Records one generated detail export file for an Invoice: its type, file name, blob path and size
 * in bytes.
 */
using System.ComponentModel.DataAnnotations;

namespace DataModels.EntityModels.Commercial;

public class InvoiceDetailExport
{
    public Guid Id { get; set; }
    public Guid InvoiceId { get; set; }
    public virtual Invoice Invoice { get; set; } = null!;

    public InvoiceDetailExportType ExportType { get; set; }

    [StringLength(200)]
    public string FileName { get; set; } = string.Empty;

    [StringLength(500)]
    public string BlobPath { get; set; } = string.Empty;

    /// <summary>
    /// A long, so file sizes above 2 GB fit.
    /// </summary>
    public long FileSizeBytes { get; set; }
    public DateTime GeneratedAt { get; set; } = DateTime.UtcNow;
}
