using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace DataModels.EntityModels.Support
{
	/// <summary>
	/// A screenshot or file attached to a ticket message. The file itself
	/// lives in the configured file-storage provider; this row holds its
	/// metadata.
	/// </summary>
	public class TicketAttachment
	{
		/// <summary>
		/// Key also used in BlobPath.
		/// </summary>
		public Guid Id { get; set; }

		/// <summary>
		/// Attachments hang off a message, not directly off the ticket.
		/// </summary>
		public Guid TicketMessageId { get; set; }

		/// <summary>
		/// Navigation for TicketMessageId.
		/// </summary>
		[ForeignKey(nameof(TicketMessageId))]
		public virtual TicketMessage? TicketMessage { get; set; }

		/// <summary>Original file name as submitted by the user.</summary>
		[Required]
		[MaxLength(500)]
		public string FileName { get; set; } = string.Empty;

		/// <summary>
		/// Storage path within the configured file-storage provider.
		/// Format: {ticketMessageId}/{attachmentId}{extension}
		/// </summary>
		[Required]
		[MaxLength(1000)]
		public string BlobPath { get; set; } = string.Empty;

		/// <summary>MIME content type, e.g. "image/png".</summary>
		[Required]
		[MaxLength(200)]
		public string ContentType { get; set; } = string.Empty;

		/// <summary>
		/// Size in bytes.
		/// </summary>
		public long FileSizeBytes { get; set; }

		/// <summary>
		/// Set at construction, not save.
		/// </summary>
		public DateTime CreatedAtUtc { get; set; } = DateTime.UtcNow;
	}
}
