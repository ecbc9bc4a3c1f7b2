using System;
using System.ComponentModel.DataAnnotations.Schema;
using DataModels.EntityModels.Commercial;

namespace DataModels.EntityModels.Support
{
	/// <summary>
	/// One org's grant of read access to a <see cref="Resource"/>. A
	/// resource can carry many of these — one per org the owner explicitly
	/// chose to share with — in addition to whatever flows down
	/// automatically through <see cref="Resource.ShareWithChildrenByDefault"/>.
	/// </summary>
	public class ResourcePropagation
	{
		/// <summary>
		/// One row per grant.
		/// </summary>
		public int Id { get; set; }

		/// <summary>
		/// FK to the shared Resource.
		/// </summary>
		public int ResourceId { get; set; }

		/// <summary>
		/// Navigation for ResourceId.
		/// </summary>
		public virtual Resource? Resource { get; set; }

		/// <summary>
		/// The organisation that received this grant.
		/// </summary>
		public Guid GrantingOrganisationId { get; set; }

		/// <summary>
		/// Navigation for GrantingOrganisationId, the receiving org despite the name.
		/// </summary>
		public virtual Organisation? GrantingOrganisation { get; set; }

		/// <summary>
		/// When the grant was made.
		/// </summary>
		public DateTime CreatedAtUtc { get; set; }

		/// <summary>
		/// Identity-plane id, not enforced as FK.
		/// </summary>
		public string? CreatedByUserId { get; set; }
	}
}
