using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace DataModels.EntityModels.Support
{
	/// <summary>
	/// A message on an UpstreamTicket (same pattern as
	/// <see cref="TicketMessage"/>, but entirely self-contained — no return
	/// path back to the originating ticket/carrier).
	/// </summary>
	public class UpstreamTicketMessage
	{
		/// <summary>
		/// Internal key.
		/// </summary>
		public Guid Id { get; set; }

		/// <summary>
		/// Parent upstream ticket.
		/// </summary>
		public Guid UpstreamTicketId { get; set; }

		/// <summary>
		/// Navigation for UpstreamTicketId.
		/// </summary>
		[ForeignKey(nameof(UpstreamTicketId))]
		public virtual UpstreamTicket? UpstreamTicket { get; set; }

		/// <summary>
		/// Body is required.
		/// </summary>
		[Required]
		public string Body { get; set; } = string.Empty;

		/// <summary>
		/// Set at construction.
		/// </summary>
		public DateTime CreatedAtUtc { get; set; } = DateTime.UtcNow;

		/// <summary>
		/// Identity-plane id of the poster.
		/// </summary>
		[Required]
		public string PostedByUserId { get; set; } = string.Empty;
	}
}
