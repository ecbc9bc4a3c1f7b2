using System;
using System.ComponentModel.DataAnnotations.Schema;
using DataModels.Enums;

namespace DataModels.EntityModels.Support
{
	/// <summary>
	/// A non-ticket record associated with a <see cref="Ticket"/> directly —
	/// e.g. the specific HardwarePhone, Account, or Did the issue is about.
	/// Generic polymorphic link rather than dedicated per-entity-type join
	/// tables, so adding a new linkable entity type later doesn't need a new
	/// migration or new navigation.
	///
	/// Customer/supplier organisation linking is intentionally NOT a row
	/// here — those are already typed FKs directly on
	/// <see cref="Ticket"/> (<c>CustomerOrganisationId</c>/
	/// <c>SupplierOrganisationId</c>).
	/// </summary>
	public class TicketLinkedEntity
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
		/// Decides which table EntityId points at; the pair is only meaningful together.
		/// </summary>
		public TicketLinkedEntityType EntityType { get; set; }

		/// <summary>
		/// Primary key of the linked record, in whatever entity table
		/// <see cref="EntityType"/> maps to. Not a real FK
		/// (generic/polymorphic), so orphan rows are possible if a linked
		/// entity is ever hard-deleted; any consumer reading linked
		/// entities should tolerate a dangling id.
		/// </summary>
		public Guid EntityId { get; set; }

		/// <summary>
		/// Human-readable label captured at link time (e.g. a phone's
		/// extension/MAC, an account's name, a DID's number) so the
		/// linked entity remains identifiable in the UI even if the
		/// record is later deleted.
		/// </summary>
		public string? DisplayLabel { get; set; }
	}
}
