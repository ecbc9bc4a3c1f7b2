using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using DataModels.EntityModels.Commercial;
using DataModels.Enums;

namespace DataModels.EntityModels.Platform;

#region ApiToken

/// <summary>
/// Represents an API token issued to users for programmatic access to the portal API. Each token is bound
/// to a specific organisation and access profile, has an expiry date, and can be revoked at any time with an
/// audit trail of who revoked it and when.
/// </summary>
public class ApiToken
{
    #region Properties

    /// <summary>
    /// Gets or sets the unique identifier for this token record.
    /// </summary>
    public Guid Id { get; set; }

    /// <summary>
    /// Gets or sets the ASP.NET Core Identity user ID of the user to whom this token was issued.
    /// </summary>
    [Required]
    public string UserId { get; set; } = string.Empty;

    /// <summary>
    /// Navigation for UserId.
    /// </summary>
    public virtual ApplicationUser? User { get; set; }

    /// <summary>
    /// Gets or sets the unique identifier of the organisation this token is scoped to.
    /// </summary>
    public Guid OrganisationId { get; set; }

    /// <summary>
    /// The token grants access only within this organisation.
    /// </summary>
    public virtual Organisation? Organisation { get; set; }

    /// <summary>
    /// Gets or sets the unique identifier of the access profile assigned to this token, determining the permissions
    /// available when using this token to access the API.
    /// </summary>
    public Guid AccessProfileId { get; set; }

    /// <summary>
    /// Permissions come from the profile, not from the issuing user's own rights.
    /// </summary>
    public virtual AccessProfile? AccessProfile { get; set; }

    /// <summary>
    /// Gets or sets the UTC date and time at which this token expires and can no longer be used.
    /// </summary>
    public DateTime ExpiresAtUtc { get; set; }

    /// <summary>
    /// Gets a value indicating whether this token is currently valid, defined as its status being <see cref="TokenStatus.Active"/>
    /// and its expiry date being in the future.
    /// </summary>
    [NotMapped]
    public bool IsValid => Status == TokenStatus.Active && ExpiresAtUtc > DateTime.UtcNow;

    /// <summary>
    /// Gets or sets the description supplied by the user at the time the token was generated —
    /// may describe its purpose.
    /// </summary>
    [Required]
    [MaxLength(500)]
    public string Description { get; set; } = string.Empty;

    /// <summary>
    /// Gets or sets the 64-character SHA-256 hex hash of the raw token value. The raw token is never persisted —
    /// only this hash — so that a database breach does not expose usable API credentials.
    /// </summary>
    [Required]
    [MaxLength(64)]
    public string TokenHash { get; set; } = string.Empty;

    /// <summary>
    /// Gets or sets the UTC date and time at which this token was generated and sent to the user.
    /// </summary>
    public DateTime GeneratedAtUtc { get; set; } = DateTime.UtcNow;

    /// <summary>
    /// Gets or sets the current lifecycle status of this token.
    /// </summary>
    public TokenStatus Status { get; set; } = TokenStatus.Active;

    /// <summary>
    /// Gets or sets the UTC date and time at which this token was revoked. Null if the token has not been revoked.
    /// </summary>
    public DateTime? RevokedAtUtc { get; set; }

    /// <summary>
    /// Gets or sets the ASP.NET Core Identity user ID of the person who revoked this token. Null if the token has
    /// not been revoked.
    /// </summary>
    public string? RevokedByUserId { get; set; }

    /// <summary>
    /// Navigation for RevokedByUserId; null until revoked.
    /// </summary>
    public virtual ApplicationUser? RevokedByUser { get; set; }

    /// <summary>
    /// Gets or sets the UTC date and time at which this token was last used to authenticate an API request.
    /// Null if the token has never been used.
    /// </summary>
    public DateTime? LastUsedAtUtc { get; set; }

    #endregion
}
#endregion
