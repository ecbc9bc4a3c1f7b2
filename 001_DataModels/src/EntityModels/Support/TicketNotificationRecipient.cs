using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using DataModels.EntityModels.Commercial;

namespace DataModels.EntityModels.Support
{
	/// <summary>
	/// A user explicitly chosen to be notified when tickets are
	/// auto-created for an organisation. An org can have any number of
	/// recipients.
	/// </summary>
	public class TicketNotificationRecipient
	{
		/// <summary>
		/// Internal key.
		/// </summary>
		public Guid Id { get; set; }

		/// <summary>
		/// Org whose auto-created tickets trigger notification.
		/// </summary>
		public Guid OrganisationId { get; set; }

		/// <summary>
		/// Navigation for OrganisationId.
		/// </summary>
		[ForeignKey(nameof(OrganisationId))]
		public virtual Organisation? Organisation { get; set; }

		/// <summary>
		/// The notified user. Identity-plane id, not enforced as an FK
		/// (same convention as <c>Ticket.CreatedByUserId</c>).
		/// </summary>
		public string UserId { get; set; } = string.Empty;

		/// <summary>
		/// Set at construction.
		/// </summary>
		public DateTime CreatedAtUtc { get; set; } = DateTime.UtcNow;
	}
}
