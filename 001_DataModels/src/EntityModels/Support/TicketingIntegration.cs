using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using DataModels.EntityModels.Commercial;
using DataModels.EntityModels.Platform;
using DataModels.Enums;

namespace DataModels.EntityModels.Support
{
	/// <summary>
	/// An organisation's configuration for one external ticketing system
	/// (see <see cref="SupportIntegrationType"/>), one row per
	/// organisation per system. Every new provider plugs in as another
	/// <see cref="SupportIntegrationType"/> value.
	/// </summary>
	public class TicketingIntegration
	{
		/// <summary>
		/// Internal key.
		/// </summary>
		public Guid Id { get; set; }

		/// <summary>
		/// Owning org.
		/// </summary>
		public Guid OrganisationId { get; set; }

		/// <summary>
		/// Navigation for OrganisationId.
		/// </summary>
		[ForeignKey(nameof(OrganisationId))]
		public virtual Organisation? Organisation { get; set; }

		/// <summary>
		/// Which provider; one row per org per type.
		/// </summary>
		public SupportIntegrationType IntegrationType { get; set; }

		/// <summary>
		/// Optional FK to the server-stored credentials for
		/// <see cref="IntegrationType"/>.
		/// </summary>
		public Guid? CredentialId { get; set; }

		/// <summary>
		/// Navigation for CredentialId.
		/// </summary>
		[ForeignKey(nameof(CredentialId))]
		public virtual ApiCredential? Credential { get; set; }

		/// <summary>
		/// Provider-specific tenant/account identifier where one exists
		/// (e.g. a Help Scout inbox ID, a Zendesk subdomain).
		/// </summary>
		[MaxLength(500)]
		public string? AccountReference { get; set; }

		/// <summary>
		/// Fully-qualified type name of the client implementation that
		/// drives this integration.
		/// </summary>
		[Required]
		[MaxLength(500)]
		public string DriverClass { get; set; } = string.Empty;

		/// <summary>
		/// New integrations start active.
		/// </summary>
		public bool IsActive { get; set; } = true;

		/// <summary>
		/// Set at construction.
		/// </summary>
		public DateTime CreatedAtUtc { get; set; } = DateTime.UtcNow;
		/// <summary>
		/// Null until edited.
		/// </summary>
		public DateTime? ModifiedAtUtc { get; set; }
	}
}
