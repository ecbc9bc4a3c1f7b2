namespace DataModels.Enums;

/// <summary>
/// Lifecycle status of a system token.
/// </summary>
public enum TokenStatus
{
    /// <summary>Token is valid and usable</summary>
    Active = 1,
    /// <summary>Token has passed its ExpiresAt date</summary>
    Expired = 2,
    /// <summary>Token was explicitly revoked by a user</summary>
    Revoked = 3
}
