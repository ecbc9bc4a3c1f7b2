/*
 * Entity for an organisation that sits in a parent-child hierarchy. It holds identity, address,
 * branding, SSO, currency and balance, spend limits, external billing and support integration,
 * capability and role flags, an installer link, ticketing settings, and audit and soft-delete
 * fields. Every navigation collection starts as an empty list, so a new instance can be filled
 * without null checks. Foreign keys pair with navigations either through explicit ForeignKey
 * attributes or through EF's name-plus-Id convention.
 */
using DataModels.EntityModels.Commercial;
using DataModels.EntityModels.Platform;
using DataModels.EntityModels.Support;
using DataModels.Enums;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using static System.Net.Mime.MediaTypeNames;

namespace DataModels.EntityModels.Commercial;

public class Organisation
{
    public Guid Id { get; set; }

    /// <summary>
    /// Optional self-reference; a null id means no parent organisation is set.
    /// </summary>
    public Guid? ParentOrganisationId { get; set; }
    public virtual Organisation? ParentOrganisation { get; set; }

    public string? AccountManagerUserId { get; set; }

    [ForeignKey(nameof(AccountManagerUserId))]
    public virtual DataModels.EntityModels.Platform.ApplicationUser? AccountManagerUser { get; set; }

    [Required]
    [MaxLength(200)]
    public string Name { get; set; } = string.Empty;

    /// <summary>
    /// Not marked Required as Name is, but it defaults to an empty string rather than null.
    /// </summary>
    [MaxLength(100)]
    public string Reference { get; set; } = string.Empty;

    public OrganisationType OrganisationType { get; set; } = OrganisationType.Customer;

    [MaxLength(255)]
    public string? CustomPortalDomain { get; set; }

    [MaxLength(255)]
    public string? CustomEmailDomain { get; set; }

    [MaxLength(500)]
    public string? BrandingPortalBaseUrl { get; set; }

    /// <summary>
    /// The address fields and several branding fields default to empty strings and carry no
    /// MaxLength, so EF maps them as unbounded text columns.
    /// </summary>
    public string AddressLine1 { get; set; } = string.Empty;

    public string AddressLine2 { get; set; } = string.Empty;

    public string AddressTown { get; set; } = string.Empty;

    public string AddressCounty { get; set; } = string.Empty;

    public string AddressPostcode { get; set; } = string.Empty;

    public string BrandingOrganisationName { get; set; } = string.Empty;

    /// <summary>
    /// Declared nullable but initialised to an empty string, so a new organisation has empty text
    /// rather than null here and in the two email sender fields below.
    /// </summary>
    [MaxLength(200)]
    public string? BrandingPortalName { get; set; } = string.Empty;

    public string BrandingSupportContactPhone { get; set; } = string.Empty;

    public string BrandingSupportContactEmail { get; set; } = string.Empty;

    [MaxLength(255)]
    public string? BrandingEmailSenderAddress { get; set; } = string.Empty;

    [MaxLength(200)]
    public string? BrandingEmailSenderName { get; set; } = string.Empty;
    public string BrandingLogoLightPath { get; set; } = string.Empty;

    public string BrandingLogoDarkPath { get; set; } = string.Empty;

    public string BrandingFaviconPath { get; set; } = string.Empty;

    public string? CustomCssOverride { get; set; }

    public string? CustomColorPrimary { get; set; }

    public string? CustomColorSecondary { get; set; }

    /// <summary>
    /// SSO is off by default; SsoType and the endpoint, certificate and secret fields below are
    /// nullable and empty on a new instance.
    /// </summary>
    public bool SsoEnabled { get; set; } = false;

    public SsoType? SsoType { get; set; }

    [MaxLength(500)]
    public string? SsoMetadataUrl { get; set; }

    [MaxLength(500)]
    public string? SsoEntityId { get; set; }

    [MaxLength(1000)]
    public string? SsoSignOnUrl { get; set; }

    [MaxLength(1000)]
    public string? SsoSignOutUrl { get; set; }

    public string? SsoCertificate { get; set; }

    [MaxLength(500)]
    public string? SsoClientSecret { get; set; }

    public Currency Currency { get; set; } = Currency.GBP;

    /// <summary>
    /// CreditLimit and CurrentBalance start at zero and declare no column type, so their stored
    /// precision is not fixed here, unlike the two spend limits below.
    /// </summary>
    public decimal CreditLimit { get; set; } = 0m;

    public decimal CurrentBalance { get; set; } = 0m;

    public bool PrepaidAccount { get; set; } = false;

    public bool DoNotRaiseCharges { get; set; } = false;

    public bool BillingEnabled { get; set; } = true;

    /// <summary>
    /// Nullable, so either limit can be left unset; when set, it is stored to two decimal places.
    /// </summary>
    [Column(TypeName = "decimal(18, 2)")]
    public decimal? MonthlySpendLimit { get; set; }

    [Column(TypeName = "decimal(18, 2)")]
    public decimal? DailySpendLimit { get; set; }

    /// <summary>
    /// Off by default; the integration type, free-text config and external customer id are all
    /// optional.
    /// </summary>
    public bool ExternalBillingEnabled { get; set; } = false;

    public BillingIntegrationType? BillingIntegrationType { get; set; }

    public string? BillingIntegrationConfig { get; set; }

    [MaxLength(255)]
    public string? ExternalBillingCustomerId { get; set; }

    public bool ExternalSupportEnabled { get; set; } = false;

    public SupportIntegrationType? SupportIntegrationType { get; set; }

    public string? SupportIntegrationConfig { get; set; }

    /// <summary>
    /// On a collection, ForeignKey names the property on ApplicationUser that points back to this
    /// organisation, not a property of this class.
    /// </summary>
    [ForeignKey("OrganisationId")]
    public virtual ICollection<DataModels.EntityModels.Platform.ApplicationUser> Users { get; set; } = new List<DataModels.EntityModels.Platform.ApplicationUser>();

    public virtual ICollection<Organisation> ChildOrganisations { get; set; } = new List<Organisation>();

    public virtual ICollection<DataModels.EntityModels.Platform.PhoneSystem> PhoneSystems { get; set; } =
        new List<DataModels.EntityModels.Platform.PhoneSystem>();

    public virtual ICollection<DataModels.EntityModels.Platform.Service> Services { get; set; } =
        new List<DataModels.EntityModels.Platform.Service>();
    /// <summary>
    /// This attribute sits above a blank line but still applies to the property below, pairing it
    /// with PstnNumberAllocation.AllocatedTo instead of leaving EF to choose by convention.
    /// </summary>
    [InverseProperty(nameof(PstnNumberAllocation.AllocatedTo))]

    public virtual ICollection<DataModels.EntityModels.Platform.PstnNumberAllocation> PstnNumberAllocations { get; set; } =
        new List<DataModels.EntityModels.Platform.PstnNumberAllocation>();

    public virtual ICollection<ServiceProductType> ServiceProducts { get; set; } =
        new List<ServiceProductType>();

    /// <summary>
    /// Pins this collection to TrunkGroup.Organisation, because DefaultTrunkGroup gives a second
    /// relationship between the same two types.
    /// </summary>
    [InverseProperty(nameof(TrunkGroup.Organisation))]
    public virtual ICollection<DataModels.EntityModels.Platform.TrunkGroup> TrunkGroups { get; set; } = new List<DataModels.EntityModels.Platform.TrunkGroup>();

    public virtual ICollection<DataModels.EntityModels.Platform.OrganisationPermittedTrunkGroup> PermittedTrunkGroups { get; set; } = new List<DataModels.EntityModels.Platform.OrganisationPermittedTrunkGroup>();

    public virtual ICollection<DataModels.EntityModels.Platform.CustomerSipTrunk> CustomerSipTrunks { get; set; } = new List<DataModels.EntityModels.Platform.CustomerSipTrunk>();

    /// <summary>
    /// A single direct price book link, kept alongside the PriceBookAssignments join rows.
    /// </summary>
    public Guid? PriceBookId { get; set; }

    public virtual PriceBook? PriceBook { get; set; }

    public virtual ICollection<OrganisationPriceBook> PriceBookAssignments { get; set; } = new List<OrganisationPriceBook>();

    public virtual ICollection<OrganisationCallRateCard> CallRateCardAssignments { get; set; } = new List<OrganisationCallRateCard>();

    public virtual ICollection<PriceBookEntryOrganisationRestriction> PriceBookEntryRestrictions { get; set; } = new List<PriceBookEntryOrganisationRestriction>();

    /// <summary>
    /// Starts as the text of an empty array and is capped at 500 characters, so the stored list
    /// must serialise within that length.
    /// </summary>
    [MaxLength(500)]
    public string PermittedServiceAreas { get; set; } = "[]"; // JSON

    public bool IsActive { get; set; } = true;

    public DateTime CreatedAtUtc { get; set; } = DateTime.UtcNow;

    public Guid? DefaultTrunkGroupId { get; set; }

    [ForeignKey(nameof(DefaultTrunkGroupId))]
    public virtual TrunkGroup? DefaultTrunkGroup { get; set; }

    public bool AllowChildOrgToCreateTrunkGroups { get; set; } = false;

    public bool CanCreateSubOrganisations { get; set; } = false;

    public bool CanWhiteLabel { get; set; } = false;

    public bool CanUseAdvancedPbx { get; set; } = false;

    /// <summary>
    /// The role flags are independent booleans, all false by default, so one organisation can hold
    /// several roles at once.
    /// </summary>
    public bool IsArc { get; set; } = false;

    public bool IsInstaller { get; set; } = false;

    public bool IsEndUser { get; set; } = false;

    /// <summary>
    /// A second self-reference. The explicit ForeignKey is needed because the id name
    /// PrimaryInstallerOrgId does not follow the navigation-plus-Id convention, which would expect
    /// PrimaryInstallerId.
    /// </summary>
    public Guid? PrimaryInstallerOrgId { get; set; }

    [ForeignKey(nameof(PrimaryInstallerOrgId))]
    public virtual Organisation? PrimaryInstaller { get; set; }

    public bool PrimaryInstallerPinned { get; set; } = false;

    public DateTime? SuspendedAtUtc { get; set; }

    public string? SuspensionReason { get; set; }

    public virtual ICollection<DestinationBarringRule> DestinationBarringRules { get; set; } = new List<DestinationBarringRule>();

    public virtual ICollection<TicketNotificationRecipient> TicketNotificationRecipients { get; set; } = new List<TicketNotificationRecipient>();

    [MaxLength(10)]
    public string? TicketReferencePrefix { get; set; }

    /// <summary>
    /// Starts at 0 for a new organisation; nothing in this class changes it.
    /// </summary>
    public int TicketSequenceNumber { get; set; } = 0;

    public bool TicketingEnabled { get; set; } = false;

    /// <summary>
    /// Defaults to true, as do BillingEnabled and IsActive; every other boolean flag here defaults
    /// to false.
    /// </summary>
    public bool BlockCallsWhenLimitExceeded { get; set; } = true;

    /// <summary>
    /// Audit and soft-delete fields: IsDeleted starts false, and the deletion and modification
    /// times and user ids stay null until set.
    /// </summary>
    public DateTime? DeletedAtUtc { get; set; }
    public string? CreatedByUserId { get; set; }
    public DateTime? ModifiedAtUtc { get; set; }
    public string? ModifiedByUserId { get; set; }
    public bool IsDeleted { get; set; } = false;
}
