using DataModels.Enums;
using DataModels.EntityModels.Platform.CallingPoints;
using DataModels.EntityModels.Commercial;
using Microsoft.AspNetCore.Identity;
using System.ComponentModel.DataAnnotations.Schema;

namespace DataModels.EntityModels.Platform
{
    /// <summary>
    /// Application user extending ASP.NET Identity with organization-specific fields
    /// Represents customer users, staff, billing contacts, NOC operators, etc.
    /// </summary>
    public class ApplicationUser : IdentityUser
    {
        /// <summary>
        /// First name of the user
        /// </summary>
        public string FirstName { get; set; } = string.Empty;

        /// <summary>
        /// Last name of the user
        /// </summary>
        public string LastName { get; set; } = string.Empty;

        /// <summary>
        /// Organisation this user belongs to
        /// </summary>
        public Guid OrganisationId { get; set; }

        /// <summary>
        /// Organisation navigation property
        /// </summary>
        public virtual Organisation Organisation { get; set; } = null!;

        /// <summary>
        /// User account role (e.g. portal administrator or user)
        /// </summary>
        public UserRole Role { get; set; } = UserRole.CustomerUser;

        /// <summary>
        /// User category (staff vs extension users)
        /// </summary>
        public UserType UserType { get; set; } = UserType.EXTENSION_USER;

        /// <summary>
        /// Optional profile image/logo URL. Null when no image is stored for the account.
        /// </summary>
        public string? ProfileImageUrl { get; set; }

        /// <summary>
        /// Organisation for which this user is the account manager
        /// </summary>
        [InverseProperty("AccountManagerUser")]
        public virtual Organisation? ManagedOrganisation { get; set; }

        /// <summary>
        /// When the user was created
        /// </summary>
        public DateTime CreatedAt { get; set; } = DateTime.UtcNow;

        /// <summary>
        /// Last login date and time (UTC)
        /// </summary>
        public DateTime? LastLoginUtc { get; set; }

        /// <summary>
        /// Last login IP address
        /// </summary>
        public string? LastLoginIp { get; set; }

        /// <summary>
        /// Last seen date and time (UTC)
        /// </summary>
        public DateTime? LastSeen { get; set; }

        /// <summary>
        /// Access profile assigned to this user
        /// </summary>
        public Guid? AccessProfileId { get; set; }
        /// <summary>
        /// Optional profile. A null AccessProfileId leaves the user with no profile-granted roles;
        /// Role and UserType are separate properties that still default to CustomerUser and
        /// EXTENSION_USER on a new object. CreatedAt is stamped when the object is constructed, not
        /// when the row is saved. The collections start as empty lists so callers can add to them
        /// without a null check.
        /// </summary>
        public virtual AccessProfile? AccessProfile { get; set; }

        /// <summary>
        /// TOTP secret for two-factor authentication
        /// </summary>
        public string? TotpSecret { get; set; }

        /// <summary>
        /// Google OAuth user ID (for linked accounts)
        /// </summary>
        public string? GoogleId { get; set; }

        /// <summary>
        /// Facebook OAuth user ID (for linked accounts)
        /// </summary>
        public string? FacebookId { get; set; }

        /// <summary>
        /// Apple OAuth user ID (for linked accounts)
        /// </summary>
        public string? AppleId { get; set; }

        /// <summary>
        /// Identifies this account as provisioned through single sign-on.
        /// </summary>
        public bool IsSsoProvisionedUser { get; set; }

        /// <summary>
        /// Collection of Calling Points this user can search and transfer calls to.
        /// This is the "Unified Group" feature.
        /// </summary>
        public virtual ICollection<DataModels.EntityModels.Platform.CallingPoints.CallingPoint> AssociatedCallingPoints { get; set; } = new List<DataModels.EntityModels.Platform.CallingPoints.CallingPoint>();

        /// <summary>
        /// Collection of Extensions owned by this user
        /// </summary>
        public virtual ICollection<DataModels.EntityModels.Platform.CallingPoints.Extension> Extensions { get; set; } = new List<DataModels.EntityModels.Platform.CallingPoints.Extension>();

        /// <summary>
        /// Collection of mobile devices registered under this user
        /// </summary>
        public virtual ICollection<MobileDevice> MobileDevices { get; set; } = new List<MobileDevice>();

        /// <summary>
        /// Collection of passkey credentials (FIDO2) registered by this user.
        /// </summary>
        public virtual ICollection<PasskeyCredential> PasskeyCredentials { get; set; } = new List<PasskeyCredential>();
    }
}
