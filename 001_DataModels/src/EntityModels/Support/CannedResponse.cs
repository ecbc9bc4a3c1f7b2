using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using DataModels.EntityModels.Commercial;

namespace DataModels.EntityModels.Support
{
	/// <summary>
	/// A pre-written ticket reply an agent can insert into the reply box.
	/// Org-scoped — a user only ever sees the canned responses of orgs in
	/// their own access set.
	///
	/// <see cref="TicketMessage.Body"/> is stored as HTML, so inserting a
	/// canned response is a straight HTML-fragment insert into the same
	/// editor — no second format to convert between.
	/// </summary>
	public class CannedResponse
	{
		/// <summary>
		/// Rows have no soft-delete flag, so removal is a hard delete.
		/// </summary>
		public Guid Id { get; set; }

		/// <summary>
		/// The org the canned response belongs to — scopes it to that org's
		/// own ticket queue.
		/// </summary>
		public Guid OrganisationId { get; set; }

		/// <summary>
		/// Required org link; scoping rests on this id, so moving a response between orgs changes
		/// who can see it.
		/// </summary>
		[ForeignKey(nameof(OrganisationId))]
		public virtual Organisation? Organisation { get; set; }

		/// <summary>
		/// Title is limited to 200 characters.
		/// </summary>
		[Required]
		[MaxLength(200)]
		public string Title { get; set; } = string.Empty;

		/// <summary>
		/// The reply text, as HTML — inserted as-is (not escaped) into the
		/// reply editor; no template/variable syntax.
		/// </summary>
		[Required]
		public string Body { get; set; } = string.Empty;

		/// <summary>
		/// Free-form comma-separated tags, used for grouping and filtering
		/// in the picker list — kept as one plain text column rather than a
		/// join table.
		/// </summary>
		[MaxLength(500)]
		public string? Tags { get; set; }

		/// <summary>
		/// Set when the object is constructed, not when it is saved.
		/// </summary>
		public DateTime CreatedAtUtc { get; set; } = DateTime.UtcNow;

		public DateTime? ModifiedAtUtc { get; set; }

		/// <summary>
		/// The user who created the canned response.
		/// </summary>
		public string? CreatedByUserId { get; set; }
	}
}
