using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using DataModels.EntityModels.Commercial;
using DataModels.Enums;

namespace DataModels.EntityModels.Support
{
	/// <summary>
	/// A support ticket. Every ticket gets a human-readable <see cref="Reference"/>
	/// (e.g. "TKT-000123") upon creation — the only identifier ever shown to
	/// external users.
	///
	/// Tickets carry a <see cref="Classification"/> alongside the
	/// <see cref="Severity"/> field, keeping the two dimensions separate.
	///
	/// - Wholesale ticket: <see cref="CustomerOrganisationId"/> +
	///   <see cref="CustomerReference"/> (free-text end-user ref the
	///   Reseller/Carrier tracks themselves) — set.
	/// <para>
	/// <see cref="RetailCustomerId"/> — optional, nullable: set when the
	/// contacting Retail Customer's own account record has been resolved.
	/// Unset means anonymous/unverified; the ticket then stands on
	/// <see cref="RequesterName"/>/<see cref="RequesterEmail"/> as a
	/// self-declared identity alone.
	/// </para>
	/// <para>
	/// <see cref="RequesterName"/>/<see cref="RequesterEmail"/> — set on
	/// portal-submitted tickets (the end caller's own declared identity);
	/// null on internally-created tickets.
	/// </para>
	/// </summary>
	public class Ticket
	{
		/// <summary>
		/// Internal key; only Reference is shown to external users.
		/// </summary>
		public Guid Id { get; set; }

		/// <summary>
		/// Required but empty by default, so it must be assigned before saving.
		/// </summary>
		[Required]
		[MaxLength(50)]
		public string Reference { get; set; } = string.Empty;

		/// <summary>
		/// Subject is limited to 500 characters.
		/// </summary>
		[Required]
		[MaxLength(500)]
		public string Subject { get; set; } = string.Empty;

		/// <summary>
		/// The Reseller's own internal reference for their end-customer's ticket history.
		/// Null/empty when RetailCustomerId is set.
		/// </summary>
		[MaxLength(200)]
		public string? CustomerReference { get; set; }

		/// <summary>
		/// The end-customer's organisation that opened the ticket.
		/// Null when RetailCustomerId is set.
		/// </summary>
		public Guid? CustomerOrganisationId { get; set; }

		/// <summary>
		/// Nullable FK; consumer tickets leave it unset.
		/// </summary>
		[ForeignKey(nameof(CustomerOrganisationId))]
		public virtual Organisation? CustomerOrganisation { get; set; }

		/// <summary>
		/// Optional link to a consumer's own account record. Null means
		/// anonymous/unverified.
		/// </summary>
		public Guid? RetailCustomerId { get; set; }

		/// <summary>
		/// The contacting person's own declared name, set on
		/// portal-submitted tickets.
		/// </summary>
		[MaxLength(200)]
		public string? RequesterName { get; set; }

		/// <summary>
		/// The contacting person's own declared email, set on
		/// portal-submitted tickets.
		/// </summary>
		[MaxLength(320)]
		public string? RequesterEmail { get; set; }

		/// <summary>
		/// Derived — true when a retail customer is linked to this ticket.
		/// </summary>
		public bool IsConsumerTicket => RetailCustomerId.HasValue;

		/// <summary>
		/// Derived — the one "who opened this" display value (ticket
		/// list, detail header, ...) should use instead of each
		/// re-deriving the same fallback chain.
		/// </summary>
		public string RequesterDisplayName =>
			CustomerOrganisation?.Name
			?? RequesterName
			?? RequesterEmail
			?? CustomerReference
			?? "Unknown";

		/// <summary>
		/// The organisation supplying the underlying service (e.g. the
		/// Reseller or Carrier whose service the end customer reports a
		/// problem with).
		/// </summary>
		public Guid SupplierOrganisationId { get; set; }

		/// <summary>
		/// Every ticket has a supplier, since the FK is non-nullable.
		/// </summary>
		[ForeignKey(nameof(SupplierOrganisationId))]
		public virtual Organisation? SupplierOrganisation { get; set; }

		/// <summary>
		/// New tickets start Open, Medium severity, GeneralQuery classification.
		/// </summary>
		public TicketStatus Status { get; set; } = TicketStatus.Open;

		public TicketSeverity Severity { get; set; } = TicketSeverity.Medium;

		/// <summary>
		/// Classification dimension of the ticket, separate from
		/// <see cref="Severity"/>. Defaults to
		/// <see cref="TicketClassification.GeneralQuery"/>.
		/// </summary>
		public TicketClassification Classification { get; set; } = TicketClassification.GeneralQuery;

		/// <summary>
		/// The supplier-side ticket ID this ticket got escalated as, if any.
		/// Null means the ticket hasn't been escalated.
		/// </summary>
		[MaxLength(200)]
		public string? ExternalTicketId { get; set; }

		/// <summary>
		/// Free-text reference to a fault/incident raised with an upstream
		/// provider, kept on each ticket row.
		/// </summary>
		[MaxLength(200)]
		public string? UpstreamFaultReference { get; set; }

		/// <summary>
		/// Datestamp of the last meaningful update on the supplier side.
		/// </summary>
		public DateTime? LastSupplierUpdatedAtUtc { get; set; }

		/// <summary>
		/// Datestamp of the last meaningful update on the customer side.
		/// </summary>
		public DateTime? LastCustomerUpdatedAtUtc { get; set; }

		/// <summary>
		/// Null while the ticket is open.
		/// </summary>
		public DateTime? ClosedAtUtc { get; set; }

		/// <summary>
		/// Defaults to construction time.
		/// </summary>
		public DateTime CreatedAtUtc { get; set; } = DateTime.UtcNow;

		/// <summary>
		/// User ID of whoever created this ticket. Empty string when the
		/// call has no user behind it.
		/// </summary>
		public string CreatedByUserId { get; set; } = string.Empty;

		// Audit fields
		public DateTime? ModifiedAtUtc { get; set; }
		/// <summary>
		/// Audit user id as an Identity-plane string.
		/// </summary>
		public string? ModifiedByUserId { get; set; }
		/// <summary>
		/// Soft delete; rows remain, so readers must filter.
		/// </summary>
		public bool IsDeleted { get; set; }
		/// <summary>
		/// Set alongside IsDeleted.
		/// </summary>
		public DateTime? DeletedAtUtc { get; set; }

		/// <summary>
		/// At most one upstream escalation record per ticket through this navigation.
		/// </summary>
		public virtual UpstreamTicket? UpstreamTicket { get; set; }

		/// <summary>
		/// Includes internal notes; filter IsInternalNote before showing a thread to customers.
		/// </summary>
		public virtual ICollection<TicketMessage> Messages { get; set; } = new List<TicketMessage>();

		/// <summary>
		/// Non-ticket records (HardwarePhone, Account, Did, etc.) linked to
		/// this ticket directly, beyond
		/// <see cref="CustomerOrganisationId"/>/<see cref="SupplierOrganisationId"/>.
		/// See <see cref="TicketLinkedEntity"/>.
		/// </summary>
		public virtual ICollection<TicketLinkedEntity> LinkedEntities { get; set; } = new List<TicketLinkedEntity>();

		/// <summary>
		/// Users tagged as a stakeholder on this ticket; see
		/// <see cref="TicketTaggedUser"/>.
		/// </summary>
		public virtual ICollection<TicketTaggedUser> TaggedUsers { get; set; } = new List<TicketTaggedUser>();
	}
}
