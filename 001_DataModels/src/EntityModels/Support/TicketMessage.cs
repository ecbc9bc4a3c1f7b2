using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace DataModels.EntityModels.Support
{
	/// <summary>
	/// A single message in a ticket's thread. Posted by a user
	/// (<see cref="PostedByUserId"/>); messages from a retail customer also
	/// carry <see cref="RetailCustomerId"/>.
	/// </summary>
	public class TicketMessage
	{
		/// <summary>
		/// Internal key.
		/// </summary>
		public Guid Id { get; set; }

		/// <summary>
		/// Owning ticket.
		/// </summary>
		public Guid TicketId { get; set; }

		/// <summary>
		/// Navigation for TicketId.
		/// </summary>
		[ForeignKey(nameof(TicketId))]
		public virtual Ticket? Ticket { get; set; }

		/// <summary>
		/// The Identity user ID of whoever posted this message.
		/// </summary>
		[Required]
		public string PostedByUserId { get; set; } = string.Empty;

		/// <summary>
		/// Set when this message was posted by the consumer on a
		/// consumer-network ticket; null for support-agent-posted messages.
		/// Provenance only (who actually said it), not a visibility rule.
		/// </summary>
		public Guid? RetailCustomerId { get; set; }

		/// <summary>
		/// Derived — true when this message came from the ticket's own
		/// consumer rather than a support agent.
		/// </summary>
		public bool IsFromRetailCustomer => RetailCustomerId.HasValue;

		/// <summary>
		/// When set, this message is an internal (non-customer-facing) note.
		/// </summary>
		public bool IsInternalNote { get; set; }

		/// <summary>
		/// Free-text message body, stored as HTML.
		/// </summary>
		[Required]
		public string Body { get; set; } = string.Empty;

		/// <summary>
		/// Set at construction; thread order depends on it.
		/// </summary>
		public DateTime CreatedAtUtc { get; set; } = DateTime.UtcNow;

		/// <summary>
		/// Files for this message; see TicketAttachment.BlobPath.
		/// </summary>
		public virtual ICollection<TicketAttachment> Attachments { get; set; } = new List<TicketAttachment>();
	}
}
