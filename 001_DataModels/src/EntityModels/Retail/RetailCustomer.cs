/*
 * Stores a brand's end customer: login email, the payment provider's customer id, profile and
 * address details, and signup attribution. It also tracks email verification state and keeps
 * one-time tokens for email verification and password reset, each stored beside its own expiry
 * time. Collections link the customer to password credentials, single sign-on identities, passkeys
 * and subscriptions.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace DataModels.EntityModels.Retail;

public class RetailCustomer
{
    public Guid Id { get; set; }

    /// <summary>
    /// Each customer belongs to exactly one brand through this required key.
    /// </summary>
    public Guid RetailBrandId { get; set; }
    [ForeignKey("RetailBrandId")]
    public virtual RetailBrand RetailBrand { get; set; } = null!;

    [Required, MaxLength(256)]
    public string Email { get; set; } = string.Empty;

    [MaxLength(100)]
    public string? ProviderCustomerId { get; set; }

    [MaxLength(100)]
    public string? DisplayName { get; set; }

    /// <summary>
    /// Two-character country code that defaults to "GB" for new customers; it is nullable, so it
    /// can still be cleared.
    /// </summary>
    [MaxLength(2)]
    public string? Country { get; set; } = "GB";

    [MaxLength(50)]
    public string? FirstName { get; set; }

    [MaxLength(50)]
    public string? LastName { get; set; }

    [MaxLength(20)]
    public string? Phone { get; set; }

    [MaxLength(100)]
    public string? CompanyName { get; set; }

    [MaxLength(200)]
    public string? AddressLine1 { get; set; }

    [MaxLength(200)]
    public string? AddressLine2 { get; set; }

    [MaxLength(100)]
    public string? City { get; set; }

    [MaxLength(20)]
    public string? PostalCode { get; set; }

    // Signup attribution
    [MaxLength(100)]
    public string? SignupSource { get; set; }

    [MaxLength(200)]
    public string? SignupUtmCampaign { get; set; }

    [MaxLength(100)]
    public string? SignupUtmMedium { get; set; }

    /// <summary>
    /// EmailVerified defaults to false, and EmailVerifiedAtUtc stays null until a verification time
    /// is written.
    /// </summary>
    public bool EmailVerified { get; set; }
    public DateTime? EmailVerifiedAtUtc { get; set; }

    // Email verification and password reset
    [MaxLength(100)]
    public string? EmailVerificationToken { get; set; }
    /// <summary>
    /// Expiry for the verification token above. The token and its time are kept together so a check
    /// can reject a token whose time has passed.
    /// </summary>
    public DateTime? EmailVerificationTokenExpiresAtUtc { get; set; }

    [MaxLength(100)]
    public string? PasswordResetToken { get; set; }
    /// <summary>
    /// Expiry for the password reset token above, paired with it in the same way.
    /// </summary>
    public DateTime? PasswordResetTokenExpiresAtUtc { get; set; }

    public bool IsActive { get; set; } = true;
    public DateTime CreatedAtUtc { get; set; } = DateTime.UtcNow;
    public DateTime? ModifiedAtUtc { get; set; }
    public DateTime? LastLoginUtc { get; set; }

    /// <summary>
    /// All four collections start as empty lists, so code can add to them on a new customer without
    /// a null check.
    /// </summary>
    public virtual ICollection<RetailCustomerCredential> Credentials { get; set; } = new List<RetailCustomerCredential>();
    public virtual ICollection<RetailSsoIdentity> SsoIdentities { get; set; } = new List<RetailSsoIdentity>();
    public virtual ICollection<RetailPasskeyCredential> PasskeyCredentials { get; set; } = new List<RetailPasskeyCredential>();
    public virtual ICollection<RetailSubscription> Subscriptions { get; set; } = new List<RetailSubscription>();
}
