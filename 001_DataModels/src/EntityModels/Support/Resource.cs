using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using DataModels.EntityModels.Commercial;

namespace DataModels.EntityModels.Support
{
	/// <summary>
	/// A file (PDF guide, image, etc.) managed by the support/knowledge-base
	/// engine. Has a single owning org plus a list of
	/// <see cref="ResourcePropagation"/> grants, one per org that receives
	/// propagated read access to this resource. Each resource also carries
	/// its own <see cref="ShareWithChildrenByDefault"/> flag controlling
	/// whether child orgs automatically pick up this resource.
	///
	/// Soft-deleted (<see cref="IsDeleted"/>) rather than hard-deleted, per
	/// the broader audit-trail convention.
	/// </summary>
	public class Resource
	{
		/// <summary>
		/// Int identity, unlike the Guid keys of the ticket tables.
		/// </summary>
		public int Id { get; set; }

		/// <summary>
		/// Title, file name and content type are required and length-limited.
		/// </summary>
		[Required]
		[MaxLength(200)]
		public string Title { get; set; } = string.Empty;

		/// <summary>Optional version label, e.g. "v2.1" or "2024-08" — free text, not parsed/ordered.</summary>
		[MaxLength(50)]
		public string? VersionNumber { get; set; }

		/// <summary>
		/// New resources default to Other.
		/// </summary>
		public Enums.ResourceCategory Category { get; set; } = Enums.ResourceCategory.Other;

		/// <summary>Stored object key/path as returned by <c>IFileStorageService.UploadAsync</c>.</summary>
		[Required]
		[MaxLength(500)]
		public string BlobPath { get; set; } = string.Empty;

		/// <summary>
		/// File name as uploaded; BlobPath is the storage key.
		/// </summary>
		[Required]
		[MaxLength(255)]
		public string OriginalFileName { get; set; } = string.Empty;

		/// <summary>
		/// The stored MIME type.
		/// </summary>
		[Required]
		[MaxLength(100)]
		public string ContentType { get; set; } = string.Empty;

		/// <summary>
		/// Size in bytes.
		/// </summary>
		public long FileSizeBytes { get; set; }

		/// <summary>
		/// The owning org; propagation rows grant access to other orgs on top of this.
		/// </summary>
		public Guid OwnerOrganisationId { get; set; }

		/// <summary>
		/// Navigation for OwnerOrganisationId.
		/// </summary>
		public virtual Organisation? OwnerOrganisation { get; set; }

		/// <summary>
		/// Whether this resource flows down to child organisations
		/// automatically, independent of whatever propagation targets have
		/// been explicitly added.
		/// </summary>
		public bool ShareWithChildrenByDefault { get; set; }

		/// <summary>
		/// Explicit grants only; children reached through ShareWithChildrenByDefault have no row
		/// here.
		/// </summary>
		public virtual List<ResourcePropagation> Propagations { get; set; } = new();

		// Audit
		public DateTime CreatedAtUtc { get; set; }

		/// <summary>
		/// Audit user ids are Identity-plane strings, not enforced FKs.
		/// </summary>
		public string? CreatedByUserId { get; set; }

		/// <summary>
		/// Null until the first edit.
		/// </summary>
		public DateTime? ModifiedAtUtc { get; set; }

		/// <summary>
		/// Who last edited.
		/// </summary>
		public string? ModifiedByUserId { get; set; }

		/// <summary>
		/// Soft-deleted rows stay in the table, so queries must filter on IsDeleted themselves.
		/// </summary>
		public bool IsDeleted { get; set; }

		/// <summary>
		/// Set alongside IsDeleted.
		/// </summary>
		public DateTime? DeletedAtUtc { get; set; }
	}
}
