using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace DataModels.EntityModels.Support
{
	/// <summary>
	/// Tags another user on a ticket — that user then sees the ticket in
	/// their own ticket list, and their replies can be treated as internal
	/// notes (<see cref="TicketMessage.IsInternalNote"/>).
	///
	/// One tag per user per ticket; <see cref="TaggedByUserId"/> records
	/// who tagged whom.
	/// </summary>
	public class TicketTaggedUser
	{
		/// <summary>
		/// Internal key.
		/// </summary>
		public Guid Id { get; set; }

		/// <summary>
		/// Tagged ticket.
		/// </summary>
		public Guid TicketId { get; set; }

		/// <summary>
		/// Navigation for TicketId.
		/// </summary>
		[ForeignKey(nameof(TicketId))]
		public virtual Ticket? Ticket { get; set; }

		/// <summary>
		/// The user being tagged in. Identity-plane id, not enforced as an
		/// FK (same convention as <see cref="Ticket.CreatedByUserId"/> /
		/// <see cref="TicketMessage.PostedByUserId"/>).
		/// </summary>
		[Required]
		[MaxLength(450)]
		public string UserId { get; set; } = string.Empty;

		/// <summary>
		/// The organisation of whoever performed the tag.
		/// </summary>
		public Guid OrganisationId { get; set; }

		/// <summary>
		/// The user who performed the tag. Identity-plane id, same
		/// convention as <see cref="UserId"/> above.
		/// </summary>
		[MaxLength(450)]
		public string TaggedByUserId { get; set; } = string.Empty;

		/// <summary>
		/// Set at construction.
		/// </summary>
		public DateTime TaggedAtUtc { get; set; } = DateTime.UtcNow;
	}
}
