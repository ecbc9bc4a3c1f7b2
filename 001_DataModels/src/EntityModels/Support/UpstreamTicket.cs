using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using DataModels.EntityModels.Platform;
using DataModels.Enums;

namespace DataModels.EntityModels.Support
{
	/// <summary>
	/// A separate, simpler support record on an upstream carrier's own side,
	/// created when one of our tickets is escalated to them.
	///
	/// Carries no <see cref="TicketSeverity"/> field and no customer
	/// identity of its own; those stay on the originating <see cref="Ticket"/>.
	/// </summary>
	public class UpstreamTicket
	{
		/// <summary>
		/// Internal key.
		/// </summary>
		public Guid Id { get; set; }

		/// <summary>
		/// Originating ticket; pairs with Ticket.UpstreamTicket.
		/// </summary>
		public Guid TicketId { get; set; }

		[ForeignKey(nameof(TicketId))]
		public virtual Ticket? Ticket { get; set; }

		/// <summary>
		/// The upstream carrier whose queue this ticket lives in.
		/// </summary>
		public Guid CarrierId { get; set; }

		/// <summary>
		/// Navigation for CarrierId.
		/// </summary>
		[ForeignKey(nameof(CarrierId))]
		public virtual Carrier? Carrier { get; set; }

		/// <summary>
		/// Status separate from the originating ticket's; the two are not synchronised here.
		/// </summary>
		public TicketStatus Status { get; set; } = TicketStatus.Open;

		/// <summary>
		/// Free-text reference to a fault raised directly with the upstream
		/// provider, distinct from <see cref="Ticket.UpstreamFaultReference"/>.
		/// </summary>
		[MaxLength(200)]
		public string? SupplierFaultReference { get; set; }

		/// <summary>
		/// Set at construction.
		/// </summary>
		public DateTime CreatedAtUtc { get; set; } = DateTime.UtcNow;

		/// <summary>
		/// Identity-plane id; empty when no user.
		/// </summary>
		public string CreatedByUserId { get; set; } = string.Empty;

		/// <summary>
		/// Null while open.
		/// </summary>
		public DateTime? ClosedAtUtc { get; set; }

		/// <summary>
		/// Null until edited.
		/// </summary>
		public DateTime? ModifiedAtUtc { get; set; }

		/// <summary>
		/// Carrier-side thread, separate from Ticket.Messages.
		/// </summary>
		public virtual ICollection<UpstreamTicketMessage> Messages { get; set; } = new List<UpstreamTicketMessage>();
	}
}
