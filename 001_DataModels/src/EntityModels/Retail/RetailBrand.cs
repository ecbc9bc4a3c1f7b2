/*
 * Describes one retail brand as a persisted entity. It holds the brand's identity and display
 * text, its owning organisation, the web domains and products it serves, and optional voice and
 * connectivity price books. It also holds mobile-app, sign-in, in-app purchase, email and
 * analytics settings, plus audit and soft-delete fields. Customers, leads, checkout attempts and
 * subscriptions point back to it through a RetailBrandId key, and its payment settings live in
 * child RetailBrandPaymentConfig rows reached through PaymentConfigs.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using DataModels.EntityModels.Commercial;

namespace DataModels.EntityModels.Retail;

public class RetailBrand
{
    /// <summary>
    /// Named Id, so Entity Framework Core treats it as the primary key by convention.
    /// </summary>
    public Guid Id { get; set; }

    [MaxLength(64)]
    public string Key { get; set; } = string.Empty;

    [MaxLength(128)]
    public string DisplayName { get; set; } = string.Empty;

    public Guid OrganisationId { get; set; }
    /// <summary>
    /// Required relation. The null! default only quiets nullable warnings, so this navigation stays
    /// null until the related Organisation row is loaded.
    /// </summary>
    [ForeignKey("OrganisationId")]
    public virtual Organisation Organisation { get; set; } = null!;

    /// <summary>
    /// Both lists start empty rather than null on a newly constructed brand, so items can be added
    /// without a null check.
    /// </summary>
    public List<string> Domains { get; set; } = new();
    public List<RetailProductType> EnabledProducts { get; set; } = new();

    /// <summary>
    /// Free-form JSON text with no schema enforced here; readers must parse it themselves and
    /// handle null.
    /// </summary>
    public string? DesignTokensJson { get; set; }
    public string? FeatureFlagsJson { get; set; }

    /// <summary>
    /// Both price book keys are nullable, so a brand may have neither, either or both price books.
    /// </summary>
    public Guid? VoicePriceBookId { get; set; }
    [ForeignKey("VoicePriceBookId")]
    public virtual PriceBook? VoicePriceBook { get; set; }

    public Guid? ConnectivityPriceBookId { get; set; }
    [ForeignKey("ConnectivityPriceBookId")]
    public virtual PriceBook? ConnectivityPriceBook { get; set; }

    [MaxLength(512)]
    public string? ReturnUrl { get; set; }

    [MaxLength(512)]
    public string? SupportUrl { get; set; }

    [MaxLength(256)]
    public string? LeadNotificationEmail { get; set; }

    /// <summary>
    /// A new brand starts as WebOnly until another mode is assigned.
    /// </summary>
    public RetailMobileAppMode MobileAppMode { get; set; } = RetailMobileAppMode.WebOnly;

    [MaxLength(512)]
    public string? IosAppStoreUrl { get; set; }

    [MaxLength(512)]
    public string? AndroidPlayStoreUrl { get; set; }

    [MaxLength(512)]
    public string? MobileAppSchemes { get; set; }

    [MaxLength(256)]
    public string? SocialGoogleClientId { get; set; }

    [MaxLength(256)]
    public string? SocialGoogleIosClientId { get; set; }

    [MaxLength(128)]
    public string? SocialGoogleClientSecretName { get; set; }

    [MaxLength(64)]
    public string? SocialFacebookAppId { get; set; }

    [MaxLength(128)]
    public string? SocialFacebookAppSecretName { get; set; }

    [MaxLength(256)]
    public string? SocialAppleServiceId { get; set; }

    [MaxLength(256)]
    public string? SocialAppleNativeAppId { get; set; }

    [MaxLength(64)]
    public string? IapAppleIssuerId { get; set; }

    [MaxLength(64)]
    public string? IapAppleKeyId { get; set; }

    [MaxLength(128)]
    public string? IapApplePrivateKeySecretName { get; set; }

    /// <summary>
    /// A plain string rather than an enum, defaulting to "Sandbox"; this model accepts any value up
    /// to 20 characters.
    /// </summary>
    [MaxLength(20)]
    public string IapAppleEnvironment { get; set; } = "Sandbox";

    [MaxLength(256)]
    public string? IapGooglePackageName { get; set; }

    [MaxLength(128)]
    public string? IapGoogleServiceAccountSecretName { get; set; }

    [MaxLength(100)]
    public string? IapMonthlyProductId { get; set; }

    [MaxLength(100)]
    public string? IapAnnualProductId { get; set; }

    /// <summary>GA4 measurement ID (G-XXXXXXXXXX).</summary>
    [MaxLength(32)]
    public string? GoogleAnalyticsId { get; set; }

    /// <summary>Sender name for transactional email.</summary>
    [MaxLength(128)]
    public string? EmailFromName { get; set; }

    /// <summary>Sender address for transactional email.</summary>
    [MaxLength(256)]
    public string? EmailFromAddress { get; set; }

    /// <summary>Support contact email.</summary>
    [MaxLength(256)]
    public string? SupportEmail { get; set; }

    /// <summary>
    /// IsActive and IsDeleted are separate flags, so a brand can be inactive without being deleted.
    /// </summary>
    public bool IsActive { get; set; } = true;
    /// <summary>
    /// Set from the clock when the object is constructed; a value loaded from the database
    /// overwrites it.
    /// </summary>
    public DateTime CreatedAtUtc { get; set; } = DateTime.UtcNow;

    public bool IsDeleted { get; set; }
    public string? CreatedByUserId { get; set; }
    public DateTime? ModifiedAtUtc { get; set; }
    public string? ModifiedByUserId { get; set; }
    public DateTime? DeletedAtUtc { get; set; }

    public virtual ICollection<RetailBrandPaymentConfig> PaymentConfigs { get; set; } = new List<RetailBrandPaymentConfig>();
}
