/*
 * Builds the Entity Framework Core model for an ASP.NET Core Identity-based context. OnConfiguring
 * silences one model-validation warning for every context instance. OnModelCreating brings each
 * entity into the model and declares its unique and filtered indexes, foreign keys and delete
 * behaviours. It also maps the addon subtypes with the table-per-concrete-type strategy and maps
 * two keyless read models onto database views. Most other calls only attach table or column
 * descriptions. EF Core runs OnModelCreating when it first builds the model for this context type,
 * and migrations are scaffolded from the result, so any edit here shows up as schema drift in the
 * next migration.
 */
using System.Linq.Expressions;
using DataModels.EntityModels.Commercial;
using DataModels.EntityModels.NetworkAppliances;
using DataModels.EntityModels.Platform;
using DataModels.EntityModels.Platform.Acs;
using DataModels.EntityModels.Retail;
using DataModels.EntityModels.Support;
using Microsoft.AspNetCore.Identity.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Diagnostics;
using OpenIddict.EntityFrameworkCore.Models;

namespace DataModels.DbContext;

/// <summary>
/// Context type whose model combines the Identity user sets inherited from IdentityDbContext with
/// the retail, commercial, platform, appliance, provisioning and support entities registered below.
/// </summary>
public class SqlDbContext : IdentityDbContext<Microsoft.AspNetCore.Identity.IdentityUser>
{
	/// <summary>
	/// Runs for every context instance before it is first used, after any options given through the
	/// constructor. Ignore stops EF from logging this event and from throwing it when warnings are
	/// configured as errors elsewhere.
	/// </summary>
	protected override void OnConfiguring(DbContextOptionsBuilder optionsBuilder)
	{
		// OpenIddict 7.x adds an implicit client→scope FK (for RFC 9068 cascade behaviour) that omits
		// an explicit [ForeignKey] attribute. The composite keys (Id, ClientId) sort ambiguously in
		// Entity Framework Core. The relationship still resolves correctly, so suppress the warning.
		optionsBuilder.ConfigureWarnings(warnings => warnings.Ignore(CoreEventId.PossibleIncorrectRequiredNavigationWithQueryFilterInteractionWarning));
	}

	/// <summary>
	/// Fluent settings made here take precedence over data annotations and naming conventions on
	/// the entity classes. Any relationship without an explicit OnDelete falls back to EF's
	/// convention: cascade when the foreign key is non-nullable, client-side set-null when it is
	/// nullable.
	/// </summary>
	protected override void OnModelCreating(ModelBuilder modelBuilder)
	{
		// Retail portal — provisioning catalog and buyer accounts.
		modelBuilder.Entity<RetailBrand>(b =>
		{
			// A second brand saved with an existing Key fails at SaveChanges with a
			// DbUpdateException, so brand creation must treat a duplicate key as a conflict.
			b.HasIndex(x => x.Key).IsUnique();
			// WithMany() with no argument gives Organisation no collection of brands. Restrict
			// makes the delete of an organisation that still owns brands fail instead of removing
			// the brands.
			b.HasOne(x => x.Organisation).WithMany().HasForeignKey(x => x.OrganisationId).OnDelete(DeleteBehavior.Restrict);
			// Voice and connectivity pricing are two independent foreign keys, so a brand may
			// point at two different price books or at the same one twice. Restrict blocks
			// deleting a price book while any brand uses it in either role.
			b.HasOne(x => x.VoicePriceBook).WithMany().HasForeignKey(x => x.VoicePriceBookId).OnDelete(DeleteBehavior.Restrict);
			b.HasOne(x => x.ConnectivityPriceBook).WithMany().HasForeignKey(x => x.ConnectivityPriceBookId).OnDelete(DeleteBehavior.Restrict);
		});
		modelBuilder.Entity<RetailBrandPaymentConfig>(b =>
		{
			// One row per provider per brand. Together with the filtered index that follows, a
			// brand may hold configs for provider A and provider B, but only one of them with
			// IsActive = 1. Switching providers therefore needs the old row inactive by the time
			// the new row is written as active.
			b.HasIndex(x => new { x.RetailBrandId, x.Provider }).IsUnique();
			// At most one active config per brand.
			b.HasIndex(x => x.RetailBrandId).IsUnique().HasDatabaseName("IX_RetailBrandPaymentConfigs_OneActivePerBrand").HasFilter("[IsActive] = 1");
			// Cascade: deleting a brand deletes its payment configs, which are reachable from the
			// brand through PaymentConfigs.
			b.HasOne(x => x.RetailBrand).WithMany(x => x.PaymentConfigs).HasForeignKey(x => x.RetailBrandId).OnDelete(DeleteBehavior.Cascade);
		});
		modelBuilder.Entity<RetailLead>(b =>
		{
			// Reference identifies a lead globally, not per brand or organisation.
			b.HasIndex(x => x.Reference).IsUnique();
			// Non-unique composite index whose column order suits queries that filter by
			// organisation, then status, then range or sort by creation time. A query that does
			// not filter on OrganisationId cannot seek on it.
			b.HasIndex(x => new { x.OrganisationId, x.Status, x.CreatedAtUtc });
			// All three lead relationships use Restrict, so a brand, organisation or price book
			// entry cannot be deleted while any lead still references it.
			b.HasOne(x => x.RetailBrand).WithMany().HasForeignKey(x => x.RetailBrandId).OnDelete(DeleteBehavior.Restrict);
			b.HasOne(x => x.Organisation).WithMany().HasForeignKey(x => x.OrganisationId).OnDelete(DeleteBehavior.Restrict);
			b.HasOne(x => x.PriceBookEntry).WithMany().HasForeignKey(x => x.PriceBookEntryId).OnDelete(DeleteBehavior.Restrict);
		});
		modelBuilder.Entity<RetailCustomer>(b =>
		{
			// Email is unique only within a brand, so the same address can register once with each
			// brand. Whether case differences count as duplicates depends on the column collation.
			b.HasIndex(x => new { x.RetailBrandId, x.Email }).IsUnique();
			// Both token indexes are non-unique lookups that let a verification or reset link be
			// resolved to its customer without a table scan.
			b.HasIndex(x => x.EmailVerificationToken);
			b.HasIndex(x => x.PasswordResetToken);
			b.HasOne(x => x.RetailBrand).WithMany().HasForeignKey(x => x.RetailBrandId).OnDelete(DeleteBehavior.Restrict);
		});
		modelBuilder.Entity<RetailCustomerCredential>(b =>
		{
			// Non-unique, so one customer may hold several credentials of the same CredentialType.
			b.HasIndex(x => new { x.RetailCustomerId, x.CredentialType });
			// Cascade: deleting a customer removes its credentials.
			b.HasOne(x => x.RetailCustomer).WithMany(c => c.Credentials).HasForeignKey(x => x.RetailCustomerId).OnDelete(DeleteBehavior.Cascade);
		});
		modelBuilder.Entity<RetailSsoIdentity>(b =>
		{
			// A given external account (provider plus provider user id) links to at most one
			// customer per brand. The same external account may still link to customers of
			// different brands.
			b.HasIndex(x => new { x.RetailBrandId, x.Provider, x.ProviderUserId }).IsUnique();
			b.HasOne(x => x.RetailBrand).WithMany().HasForeignKey(x => x.RetailBrandId).OnDelete(DeleteBehavior.Restrict);
			// Cascade on the customer but Restrict on the brand: deleting a customer drops its SSO
			// links, while deleting a brand is refused as long as any link names it.
			b.HasOne(x => x.RetailCustomer).WithMany(c => c.SsoIdentities).HasForeignKey(x => x.RetailCustomerId).OnDelete(DeleteBehavior.Cascade);
		});
		modelBuilder.Entity<RetailIapReceipt>(b =>
		{
			// A receipt with a Provider and TransactionId pair already stored fails to insert, so
			// a repeated delivery of the same transaction surfaces as a unique-key violation.
			b.HasIndex(x => new { x.Provider, x.TransactionId }).IsUnique();
			// Non-unique, since several receipts may share one OriginalTransactionId for a
			// provider.
			b.HasIndex(x => new { x.Provider, x.OriginalTransactionId });
			b.HasOne(x => x.RetailBrand).WithMany().HasForeignKey(x => x.RetailBrandId).OnDelete(DeleteBehavior.Restrict);
		});
		modelBuilder.Entity<RetailPendingClaim>(b =>
		{
			// IsClaimed gets no column. EF cannot translate it inside a LINQ query that runs as
			// SQL, so it may only be read on materialised objects.
			b.Ignore(x => x.IsClaimed);
			// ClaimToken must be unique across all brands. The next index lets one provider
			// subscription back at most one pending claim.
			b.HasIndex(x => x.ClaimToken).IsUnique();
			b.HasIndex(x => new { x.Provider, x.ProviderSubscriptionId }).IsUnique();
			// The reserved subscription and the claiming customer are optional links with
			// Restrict, so neither can be deleted while a claim points at it.
			b.HasOne(x => x.RetailBrand).WithMany().HasForeignKey(x => x.RetailBrandId).OnDelete(DeleteBehavior.Restrict);
			b.HasOne(x => x.ReservedSubscription).WithMany().HasForeignKey(x => x.ReservedSubscriptionId).OnDelete(DeleteBehavior.Restrict);
			b.HasOne(x => x.ClaimedByCustomer).WithMany().HasForeignKey(x => x.ClaimedByCustomerId).OnDelete(DeleteBehavior.Restrict);
		});
		modelBuilder.Entity<RetailPasskeyCredential>(b =>
		{
			// CredentialId is unique across every customer, not per customer, so the same
			// credential cannot be registered to two accounts.
			b.HasIndex(x => x.CredentialId).IsUnique();
			// Cascade: deleting a customer deletes its passkeys.
			b.HasOne(x => x.RetailCustomer).WithMany(c => c.PasskeyCredentials).HasForeignKey(x => x.RetailCustomerId).OnDelete(DeleteBehavior.Cascade);
		});
		// Entity<T>() with no configuration only puts the type into the model, so its table, key
		// and columns follow conventions. Removing such a call drops the type from the model, and
		// the next migration would drop its table, unless the type is reachable another way, such
		// as a DbSet or a navigation.
		modelBuilder.Entity<RetailRefreshToken>();
		modelBuilder.Entity<RetailSubscription>();
		modelBuilder.Entity<RetailVoucher>();
		modelBuilder.Entity<RetailVoucherUsage>();
		modelBuilder.Entity<RetailCheckoutAttempt>();
		modelBuilder.Entity<RetailWebhookLog>();

		// ToTable with HasComment stores a table description that migrations write to the
		// database. Editing the text produces a new migration even though no column changes.
		modelBuilder.Entity<PriceBook>().ToTable(tableBuilder => tableBuilder.HasComment("Defines a price book containing line units and related pricing details. Price books can now store per-unit recurring charges and cost-per-unit values so non-quantity units can be priced without being fully hardcoded in application logic."));
		modelBuilder.Entity<CallRateCard>().ToTable(tableBuilder => tableBuilder.HasComment("Defines destination-based call rates for an organisation, including official wholesale origin coverage, default or mobile wholesale cost basis, and call-status-region-aware pricing configuration. Tables share the Commercial schema."));

		// Addon is the base of the addon hierarchy. The Ip, Hardware and ManagedRouter subtypes
		// configured below refine it, while Voice and Misc get no subtype configuration in this
		// method.
		modelBuilder.Entity<Addon>(b =>
		{
			// The entity-level HasComment sets the same kind of table description as
			// ToTable(...HasComment) above.
			b.HasComment("Provider-level blueprint for a billable add-on. Defines the Domain classifier and the optional supplier invoice name or description used when line items and invoices are produced; tenant-specific variations live on ServiceAddon, and pricing is layered through PriceBookEntry and ServiceAddonPriceOverride.");
			b.Property(x => x.Domain).HasComment("High-level classifier that drives which kind of subscription configuration row (ServiceAddon) the addon layers onto. Voice covers phone-number-level numbering features (call forwarding, teams calling); Ip covers IP-address-level features (fixed IP, wireguard); Hardware covers enriched physical hardware add-ons (e.g. router, managed switch) linked to the local HardwareDevice catalogue; ManagedRouter covers the ISP-managed router lifecycle feature linked to the Prirotor.Models.Mikrotik ManagedRouterDevice catalogue; Misc covers all other generally-available billable add-ons. The supplier invoice name on the parent AddonGroup is used to label Voice, Ip, and Misc invoice lines and their descriptions; the per-add-on invoice description similarly labels Hardware and ManagedRouter lines.");
			// Non-unique index so queries that pick add-ons of one Domain can seek rather than
			// scan.
			b.HasIndex(x => x.Domain);
			// No OnDelete is given, so deleting a group cascades to its addons if GroupId is
			// non-nullable, or nulls GroupId on tracked addons if it is nullable.
			b.HasOne(x => x.Group).WithMany(x => x.Addons).HasForeignKey(x => x.GroupId);
		});
		modelBuilder.Entity<IpAddon>(b =>
		{
			// Declares this subtype with the table-per-concrete-type strategy and ties it to the
			// Domain value AddonDomain.Ip. The Hardware and ManagedRouter blocks repeat the
			// pattern with their own AddonDomain value, and each subtype repeats the Domain index.
			b.UseTpcMappingStrategy().HasDiscriminator("Domain", typeof(AddonDomain)).HasValue(AddonDomain.Ip);
			b.HasIndex(x => x.Domain);
		});
		modelBuilder.Entity<HardwareAddon>(b =>
		{
			b.UseTpcMappingStrategy().HasDiscriminator("Domain", typeof(AddonDomain)).HasValue(AddonDomain.Hardware);
			b.HasIndex(x => x.Domain);
			// Restrict: a hardware catalogue device cannot be deleted while any hardware addon
			// references it.
			b.HasOne(x => x.Device).WithMany().HasForeignKey(x => x.DeviceId).OnDelete(DeleteBehavior.Restrict);
		});
		modelBuilder.Entity<ManagedRouterAddon>(b =>
		{
			b.UseTpcMappingStrategy().HasDiscriminator("Domain", typeof(AddonDomain)).HasValue(AddonDomain.ManagedRouter);
			b.HasIndex(x => x.Domain);
			// Restrict: a router device catalogue row cannot be deleted while any managed-router
			// addon references it.
			b.HasOne(x => x.RouterDevice).WithMany().HasForeignKey(x => x.RouterDeviceId).OnDelete(DeleteBehavior.Restrict);
		});
		modelBuilder.Entity<AddonAvailability>(b =>
		{
			b.HasComment("Controls whether a provider add-on can be attached to an organisation, optionally restricted to a net profile/service combination.");
			// Non-unique, so several availability rows may exist for the same organisation and
			// addon.
			b.HasIndex(x => new { x.OrganisationId, x.AddonId });
			// Defends against illegal PriceBookEntry references that bypass the API normalisation block
			// (see DataApi PriceBooksController.EnforceMirrorInvariantAsync). AddonAvailability's
			// DefaultPriceBookEntryId is only expected to reference Add-on-scoped entries with SourceVariantId
			// matching items from the move-target variant; this FK keeps the declared target key resolvable
			// against PriceBookEntries once it exists.
			b.HasOne(x => x.DefaultPriceBookEntry).WithMany().HasForeignKey(x => x.DefaultPriceBookEntryId).OnDelete(DeleteBehavior.NoAction);
		});
		modelBuilder.Entity<AddonGroup>(b =>
		{
			b.HasComment("Admin-defined provisioning collection that gates which add-ons can be attached together and carries a supplier invoice name (OCS-mapped invoice item name) used when the group invoices. AddonGroupId is assigned on the Subscription itself; the cluster of subscriptions sharing the same AddonGroupId is what constitutes a group of related services being provisioned together, as opposed to an individual instance.");
			b.Property(x => x.SupplierInvoiceName).HasComment("OCS-mapped invoice item name for this add-on group — on a voice add-on line this labels the number; on an IP add-on line this labels the IP. Carries no monetary value: the money comes from the linked price book entries.");
		});
		modelBuilder.Entity<AddonGroupAvailability>(b =>
		{
			b.HasComment("Controls whether an add-on group can be offered to an organisation, optionally restricted to a net profile/service combination.");
			// Non-unique lookup of an organisation's availability rows for one add-on group.
			// Duplicate pairs are allowed.
			b.HasIndex(x => new { x.OrganisationId, x.AddonGroupId });
		});
		modelBuilder.Entity<ServiceAddon>(b =>
		{
			// The IpLookupStrategy default below is a database default. EF omits a property that
			// still holds its CLR default on insert, so a new row left at the enum's zero value,
			// or set to it explicitly, is stored as RadiusCheckLookupStrategy.Ip.
			b.HasComment("Subscription-level configuration referencing provider Addon blueprints: Voice for phone-number add-ons (each has one or more ServiceAddonPriceOverride rows attaching them to the subscription's active PriceBookEntry); IpAddress for an allocated fixed public IP address (holds a FramedIPAddress attribute that is reconciled against the subscription's RADIUS Check IP); Hardware for an enriched physical hardware add-on (links to a Commercial HardwareDevice); ManagedRouter for the ISP-managed router lifecycle feature (River CE download/install, scheduled config deployment, WAN onboarding); Misc for every other generally-available billable add-on not otherwise enumerated. Deleting a subscription group removes the subscription, all child ServiceAddons (including IpAddress and Hardware), and its RADIUS attribute rows via the PostSubscriptionDelete trigger — but the allocated/registered FramedIPAddress and the registered device cost is intentionally left behind to keep the reservation/registration history intact, so any IpTransition or registration workflow that pivots on deleted ServiceAddons should expect to need to clean up the orphaned backing allocation or device row itself. Migrating a subscription to a different price book preserves an add-on PriceBookEntry's identity and resolves each IP add-on's per-slot AddonDomain.Ip entry through its SourceVariantId: a target price book containing an entry with the same shared SourceVariantId is resolved and reused; otherwise a per-slot workflow request is queued carrying the target product variant. After the move, every resolved IP add-on slot uses one direct reference to the target add-on PriceBookEntry. TargetPriceBookEntryId remains the public move contract; implicit backing FramedIPAddress subscription moves are blocked, and clients must transfer backing IPs explicitly before requesting an upgrade.");
			// Legacy default required the IP in the subscription's RADIUS Check; per-add-on `IpLookupStrategy` rows on each IpAddon overlay and may override this.
			b.Property(x => x.IpLookupStrategy).HasDefaultValue(DataModels.EntityModels.Platform.RadiusCheckLookupStrategy.Ip);
			// Serves lookups such as "this addon on this subscription in this status". Any query
			// that filters on SubscriptionId alone can also use it.
			b.HasIndex(x => new { x.SubscriptionId, x.AddonId, x.Status });
			// Lets the add-on domain mix of a subscription be read from the index, using the
			// denormalised AddonDomain column rather than a join to Addon.
			b.HasIndex(x => new { x.SubscriptionId, x.AddonDomain });
			// Both are non-unique lookup indexes, so several service addons may share a
			// RegisteredDuid or a bundle URL.
			b.HasIndex(x => x.RegisteredDuid);
			b.HasIndex(x => x.ManagedRouterCurrentBundleUrl);
			b.Property(x => x.AddonDomain).HasComment("Local denormalisation of the linked local Addon's Domain enum (a parallel copy of the Commercial.AddonDomain blueprint discriminator) so the whole subscription's add-on domain mix can be queried without a join; kept in sync by the PostSubscriptionServiceAddonDomainSync trigger. Expected values: 1 = Voice, 2 = Ip, 3 = Hardware, 4 = ManagedRouter, 5 = Misc.");
			b.Property(x => x.SupplierInvoiceName).HasComment("Optional free-text label (e.g. the invoice description or a customer-specific name such as \"Support unit: Joe Bloggs\"). For voice add-ons this is the OCS-mapped invoice item name; for ip and misc add-ons it is the price-book product variant or group supplier invoice name snapshot used when the group is invoiced. For hardware add-ons it carries no invoice meaning (money comes from the linked price book entries) and is otherwise unused.");
			b.Property(x => x.IpAddressServiceAddonId).HasComment("Sub-type discriminator for this row: null = generic add-on, NumberServiceAddonId set = enriched voice configuration, HardwareServiceAddonId set = enriched hardware configuration, ManagedRouterServiceAddonId set = enriched managed-router configuration, and the IpAddressServiceAddonId it points at is the enriched IP row. Independent from Addon.Domain: a field order added directly via the admin may not have an enriched sub-type row but still represents an enriched IP entity by Addon domain.");
			b.Property(x => x.NumberServiceAddonId).HasComment("When set, points at the voice (NumberServiceAddon) sub-type row rather than the generic ServiceAddon or IpAddressServiceAddon. Enum callers should use PlatformEntityQueryService.GetRelevantServiceAddonIds.");
			b.Property(x => x.HardwareServiceAddonId).HasComment("When set, points at the enriched hardware (HardwareServiceAddon) sub-type row rather than the generic ServiceAddon, IpAddressServiceAddon, or NumberServiceAddon sub-types. Used for rack-mounted switches/NAS/etc that are provisioned alongside a subscription. Enum callers should use PlatformEntityQueryService.GetRelevantServiceAddonIds.");
			b.Property(x => x.ManagedRouterServiceAddonId).HasComment("When set, points at the enriched managed-router (ManagedRouterServiceAddon) sub-type row rather than the generic ServiceAddon, IpAddressServiceAddon, NumberServiceAddon, or HardwareServiceAddon sub-types. Used for the ISP-managed router lifecycle feature. Enum callers should use PlatformEntityQueryService.GetRelevantServiceAddonIds.");
			// Cascade: deleting the group deletes its service addons at the database level and for
			// tracked entities.
			b.HasOne(x => x.Group).WithMany(x => x.Addons).HasForeignKey(x => x.GroupId).OnDelete(DeleteBehavior.Cascade);
			// A backing FramedIPAddress defines its subscription reservation through OnSubscriptionId.
			// Moving an IP between subscriptions is allowed only when the backing row is unreserved.
			b.HasOne(x => x.FramedIpAddress).WithMany(x => x.Addons).HasForeignKey(x => x.IpAddressId).OnDelete(DeleteBehavior.NoAction);
		});
		// The IpLookupStrategy default below uses the same EF insert rule: a new row whose value
		// is still the enum's zero value is written with the database default Ip, while updates to
		// existing rows are unaffected.
		modelBuilder.Entity<IpAddressServiceAddon>(b =>
		{
			b.HasComment("Enriched IP-address add-on row layered onto a ServiceAddon when the underlying Addon's Domain is AddonDomain.Ip (e.g. a configurable IP family/address for an appliance). FramedIpAddress carries the AntiSpoofing (Check) and IpAssignment (Reply) attribute objects including the provisioned/configured IP values, assigned via Configure(...) by the addon-driven-net-rows trigger which batch-reconciles FramedIpAddress against the subscription's RADIUS Check table after every AddonGroup invoice post; null legacy Framed-IP(v6) rows still self-heal against the linked RadReply rows.");
			// Legacy default required the IP in the RADIUS Check; pick the U0032-era behaviour
			// for new rows. Existing rows retain whatever value migrations backfilled.
			b.Property(x => x.IpLookupStrategy).HasDefaultValue(DataModels.EntityModels.Platform.RadiusCheckLookupStrategy.Ip);
		});
		// Only a table description is configured here; columns, key and relationships of this
		// entity come from conventions and annotations.
		modelBuilder.Entity<HardwareServiceAddon>(b =>
		{
			b.HasComment("Installed-unit row for an enriched physical hardware add-on. References a Commercial HardwareDevice in the local Hardware catalogue. Fields capture per-unit installation state, including the Paddle SubscriptionItem id (PaddleItemId) and a configurable PaddleBillingIntervalUnit/PaddleBillingIntervalCount pair (defaulting to month/1 per the U0045 supplier charge-schedule convention) so each hardware line gets its own billing cadence.");
		});
		// As with the hardware row, only a table description is set; everything else is mapped by
		// convention.
		modelBuilder.Entity<ManagedRouterServiceAddon>(b =>
		{
			b.HasComment("Enriched managed-router (ISP-managed router lifecycle feature) row. Carries channel selection, the optional configuration deploy schedule, the Mikrotik ManagedRouterDevice catalogue link, and op counters maintained by the post-* triggers fired from subscription / RADIUS Check / invoice events.");
		});
		modelBuilder.Entity<PriceBookEntry>().ToTable(tableBuilder => tableBuilder.HasComment("Pricing rules that apply when an organisation uses a specific service configuration. A price book is linked by net profile and service, and optionally narrowed further to a named regional/carrier or similarly named local feature/background/threshold/package/unit context (each independently optional) so different prices can apply when the configuration, service, and any supplied context all line up — including optional line items such as call bundles or teams-voice packages."));
		// Calling Entity<PriceBookEntry> a second time returns the builder for the same entity
		// type, so both calls add to one configuration.
		modelBuilder.Entity<PriceBookEntry>(b =>
		{
			b.HasComment("Associates an unversioned product variant blueprint with a price book so pricing can vary by organisation or organisation type. The same price book ID is routed to either the Add-on or the Variant scope based on which blueprint is stored, and each side carries its own pricing columns (AddonDomain and PortProvisioningFee on the add-on side; PortSpeedMbps and CallBundleId on the variant side) that only apply when the referenced blueprint lives in that scope. CallBundleId is nullable because a variant entry may price a call-bundle pack, a bare number without a pack, or the add-on onboarding/install fee — read through the variant's Kind. Available/removed windows use shared universal-availability semantics; no geographic distance or coordinate criterion is stored on price book entries.");
			b.Property(x => x.MinimumCommitmentMonths).HasComment("Optional minimum subscription term in whole months enforced when this entry is selected during quote or order — callers cannot complete the order until TermEndsUtc (estimated from the subscription's term and any existing cancellation) falls on or after StartedUtc + MinimumCommitmentMonths. Leaving it null means no minimum-commitment enforcement, which is also the default for downgrades and retails. The order entity carries its own ExitFeeApplicable nullable bool because an exit fee can only be decided at order-entity creation time (e.g. 'this leg has an outstanding fee chargeable on cancellation') — it does not have to mirror the entry's commitment value. Because the controller-level enforcement can only block an in-request operation, callers driving legs from upstream availability events must poll with ValidateCurrentAvailability(checkCommitment: true) so the leg is torn down with Cause=\"CommitmentNotMet\" once the upstream is able to serve it later. Read CommitmentUnmetService (via USP_DYNAMICS_USER_API_GET_COMMITMENT_UNMET) to surface the same pairing in a bulk 'commitment not met' report.");
			// NoAction leaves deletes to the database constraint: deleting a referenced addon
			// blueprint or call bundle blueprint fails while an entry still points at it, and EF
			// does not null the key on tracked entries.
			b.HasOne(x => x.AddonDomainBlueprint).WithMany().HasForeignKey(x => x.AddonDomainBlueprintId).OnDelete(DeleteBehavior.NoAction);
			b.HasOne(x => x.CallBundleBlueprint).WithMany().HasForeignKey(x => x.CallBundleBlueprintId).OnDelete(DeleteBehavior.NoAction);
		});
		// Configured with descriptions only. The restriction semantics described in these comments
		// are not enforced by any constraint or index in this model.
		modelBuilder.Entity<PriceBookEntryOrganisationRestriction>(b =>
		{
			b.HasComment("Optional specific-organisation scope for a price book entry. When one or more rows exist for an entry, the entry is restricted to those listed organisations instead of organisation-type matching, so tariffs can be granted to particular accounts (e.g. a wholesale buyer) independent of their organisation type. The organisation type list and the organisation list are intersected when both are present: a mismatched type wins over a listed organisation. State is two row-level booleans: a row must have exactly one of IsInherited (consume only — no PriceBookEntryOrganisationRestriction rows of our own, every entry the organisation can use comes from IsInherited branches on its own ancestors) or IsDistributor (grant only — PriceBookEntryOrganisationRestriction rows naming exactly the listed organisations using the pinned price book, plus optional DescendantVariant rows that additionally broadcast the curated variants to descendants already resolved at evaluation time). DescendantVariant rows are invisible on the granting tenant itself — they only flow through the pairing grant's evaluation and are filtered out of the granting tenant's own price-list endpoints; IsInherited takes no DescendantVariant rows.");
			b.Property(x => x.IsDistributor).HasComment("True = authoritative distribution/grant list. True with no rows = black hole (no organisation matches). True with rows = the pinned price book's entries are visible to only the listed organisations (UNION-per-organisation with all other matching resolution). True with DescendantVariant rows = additionally grants any of the curated restrictions' variants to descendants of the listed organisations already in the distribution (evaluation-time expansion — newly added tenants are not auto-included, descendant restrictions on disposable tenants are silently inert, DistributorPriceBookRestriction rows are never cascaded). Always False when IsInherited is True and no RetailsAndDistributors rows exist.");
			b.Property(x => x.IsInherited).HasComment("True = consume list — every organisation cascades from its UpstreamId parent's own restriction state and RetailsAndDistributors rows (AND in addition to the general pivot) before its local IsInherited/IsDistributor values are evaluated for a further entry. No PriceBookEntryOrganisationRestriction rows of our own; identical to leaving restriction info absent. False with no rows = island (no organisation matches). False = grant authority — drives every RetailsAndDistributors additive step both at this entry as a direct candidate and at every descendant purely through UpstreamId parent cascade. False with no rows = island (no organisation matches).");
		});
		modelBuilder.Entity<SupplementaryBroadbandCoverage>();
		// The MustSurviveMigrations trigger drops every column that isn't OrganisationId/Started/Ended
		// on installations where it already exists. The design-time model has to mirror those
		// survivors or the next migration scaffold will propose dropping Path/ShouldLoop/Volume/
		// OrgIs24Motd/OrganisationId — generating a PostInstall script that would revert the trigger's
		// work on every fresh installation while leaving the trigger body intact.
		modelBuilder.Entity<AudioPlayoutItem>().ToTable(tableBuilder => tableBuilder.HasTrigger("PostAudioPlayoutItemChanged"));
		// These types are mapped purely by convention, with no indexes or delete rules beyond EF's
		// defaults.
		modelBuilder.Entity<OrganisationAccessRestriction>();
		modelBuilder.Entity<OrganisationAccessRestrictionCleanupLog>();
		modelBuilder.Entity<PortOrder>();
		modelBuilder.Entity<FunctionsAppServerRole>(b =>
		{
			// Non-unique, so many role rows may share a ServerRoleType.
			b.HasIndex(x => x.ServerRoleType);
		});
		// FunctionApp / FunctionAppServer — separate ServerRole type so the Platform Functions service is a source of truth independent of DataApi
		modelBuilder.Entity<FunctionApp>(b =>
		{
			// The explicit key repeats what the Id naming convention would infer; keep it in step
			// if the key property changes.
			b.HasKey(x => x.Id);
			// Key must be unique across all apps, while DisplayName is indexed for lookup only and
			// may repeat.
			b.HasIndex(x => x.Key).IsUnique();
			b.HasIndex(x => x.DisplayName);
		});
		modelBuilder.Entity<FunctionAppServer>(b =>
		{
			b.HasKey(x => x.Id);
			// Unique key only on IP address.
			b.HasIndex(x => x.MyIpAddress).IsUnique();
			// ServerName is indexed for search but may repeat, because uniqueness sits on the IP
			// address.
			b.HasIndex(x => x.ServerName);
			// Restrict: a function app cannot be deleted while any server names it as preferred.
			// The foreign key property has a different name from the navigation, so it must be
			// spelled out.
			b.HasOne(x => x.PreferredApp).WithMany().HasForeignKey(x => x.PreferredHandlesTypesContinuousIntegrationAppId).OnDelete(DeleteBehavior.Restrict);
		});

		modelBuilder.Entity<NetworkApplianceInstance>(b =>
		{
			// One instance per software and device fingerprint pair. The explicit database name
			// keeps the index name fixed regardless of EF's naming rules, so anything referring to
			// it by name stays valid.
			b.HasIndex(x => new { x.NetworkApplianceSoftwareId, x.DeviceFingerprint }).IsUnique().HasDatabaseName("UX_NetworkApplianceInstances_Software_Fingerprint");
			// The two verification references are indexed for reverse lookups and use NoAction, so
			// deleting a verification that an instance still references fails at the database.
			b.HasIndex(x => x.CompletedResidentialVerificationId);
			b.HasIndex(x => x.CompletedBusinessVerificationId);
			b.HasOne(x => x.CompletedResidentialVerification).WithMany().HasForeignKey(x => x.CompletedResidentialVerificationId).OnDelete(DeleteBehavior.NoAction);
			b.HasOne(x => x.CompletedBusinessVerification).WithMany().HasForeignKey(x => x.CompletedBusinessVerificationId).OnDelete(DeleteBehavior.NoAction);
		});
		modelBuilder.Entity<NetworkApplianceFingerprintChange>();
		modelBuilder.Entity<NetworkApplianceActivationToken>();
		modelBuilder.Entity<NetworkApplianceLeaseIssuance>();
		modelBuilder.Entity<NetworkApplianceTelemetrySample>();
		modelBuilder.Entity<AreaCode>();
		// Indexed on ServerRoleType in the same way as the other server-role entities, without
		// uniqueness.
		modelBuilder.Entity<AcsServerRole>(b =>
		{
			b.HasIndex(x => x.ServerRoleType);
		});
		modelBuilder.Entity<AcsManufacturer>(b =>
		{
			// Manufacturer names must be unique.
			b.HasIndex(x => x.Name).IsUnique();
		});
		modelBuilder.Entity<AcsManufacturerOui>(b =>
		{
			// Non-unique, so one OUI may appear on rows for more than one manufacturer.
			b.HasIndex(x => x.OUI);
			// The manufacturer relationship has no OnDelete and follows the cascade or set-null
			// convention. The default profile uses SetNull, so deleting a profile clears
			// DefaultAcsDeviceProfileId on the OUI rows instead of deleting them.
			b.HasOne(x => x.AcsManufacturer).WithMany(x => x.OUIs).HasForeignKey(x => x.AcsManufacturerId);
			b.HasOne(x => x.DefaultDeviceProfile).WithMany().HasForeignKey(x => x.DefaultAcsDeviceProfileId).OnDelete(DeleteBehavior.SetNull);
		});
		modelBuilder.Entity<AcsDeviceProfile>();
		modelBuilder.Entity<AcsParameterMapping>();
		modelBuilder.Entity<AcsDevice>();
		modelBuilder.Entity<CpeRouter>();
		// The non-generic, Type-based builder takes member names as strings. nameof keeps "State"
		// and the seven AcsEntityState property names checked at compile time. The index is one
		// composite index in the listed order, so only queries that filter on ModifiedOnUtc first
		// can seek on it.
		modelBuilder.Entity(typeof(IAcsRootTable), b =>
		{
			// EntityState
			b.OwnsOne(typeof(AcsEntityState), nameof(AcsDevice.State)).HasIndex(nameof(AcsEntityState.ModifiedOnUtc), nameof(AcsEntityState.Created), nameof(AcsEntityState.Inform), nameof(AcsEntityState.Serialized), nameof(AcsEntityState.Deserialized), nameof(AcsEntityState.RebootDue), nameof(AcsEntityState.Dirty));
		});
		modelBuilder.Entity<AcsConfigTemplate>(b =>
		{
			// Non-unique lookup by template Path.
			b.HasIndex(x => x.Path);
		});
		modelBuilder.Entity<AcsConfigTemplateEntry>();
		modelBuilder.Entity<AcsDeviceConfigOverride>();
		modelBuilder.Entity<AcsVoicePort>();
		modelBuilder.Entity<AcsFirmware>();

		// AcsActionLog and the ACS types just above are mapped by convention only.
		modelBuilder.Entity<AcsActionLog>();
		modelBuilder.Entity<RadiusServerRole>(b =>
		{
			b.HasIndex(x => x.ServerRoleType);
			// Both RadiusServerRole indexes lead with ServerRoleType; the wider one also covers
			// RoleCapabilityValues for queries that filter on both.
			b.HasIndex(x => new { x.ServerRoleType, x.RoleCapabilityValues });
			// Check and reply table settings are each indexed as a filter/union pair, matching
			// queries that select roles by both columns.
			b.HasIndex(x => new { x.CheckFilterTables, x.CheckUnionTable });
			b.HasIndex(x => new { x.ReplyFilterTables, x.ReplyUnionTable });
		});
		modelBuilder.Entity<RadiusClient>();
		modelBuilder.Entity<RadiusResponseProfile>();
		// Each foreign key and status or time column gets its own single-column index. Every
		// navigation below uses NoAction, so deleting an organisation, account, service, addon,
		// net profile, RADIUS client or port order fails while any ticket still references it.
		modelBuilder.Entity<Ticket>(b =>
		{
			b.HasIndex(x => x.Status);
			b.HasIndex(x => x.Pause);
			b.HasIndex(x => x.AssigneeOperatorId);
			b.HasIndex(x => x.RequestingOrganisationId);
			b.HasIndex(x => x.TuServiceProviderAccountId);
			b.HasIndex(x => x.NetProfileId);
			b.HasIndex(x => x.RadiusClientId);
			b.HasIndex(x => x.TuServiceProviderServiceId);
			b.HasIndex(x => x.TuServiceProviderRemoteReference);
			b.HasIndex(x => x.TuServiceProviderAddonId);
			b.HasIndex(x => x.PortOrderId);
			b.HasIndex(x => x.InstalledRouterId);
			b.HasIndex(x => x.InstalledConnectionDeviceId);
			b.HasIndex(x => x.DuplicateOfTicketId);
			b.HasIndex(x => x.CreatedAtUtc);
			b.HasIndex(x => x.ResolvedAtUtc);
			b.HasOne(x => x.RequestingOrganisation).WithMany().HasForeignKey(x => x.RequestingOrganisationId).OnDelete(DeleteBehavior.NoAction);
			b.HasOne(x => x.TuServiceProviderAccount).WithMany().HasForeignKey(x => x.TuServiceProviderAccountId).OnDelete(DeleteBehavior.NoAction);
			b.HasOne(x => x.TuServiceProviderService).WithMany().HasForeignKey(x => x.TuServiceProviderServiceId).OnDelete(DeleteBehavior.NoAction);
			b.HasOne(x => x.TuServiceProviderAddon).WithMany().HasForeignKey(x => x.TuServiceProviderAddonId).OnDelete(DeleteBehavior.NoAction);
			b.HasOne(x => x.NetProfile).WithMany().HasForeignKey(x => x.NetProfileId).OnDelete(DeleteBehavior.NoAction);
			b.HasOne(x => x.RadiusClient).WithMany().HasForeignKey(x => x.RadiusClientId).OnDelete(DeleteBehavior.NoAction);
			b.HasOne(x => x.PortOrder).WithMany().HasForeignKey(x => x.PortOrderId).OnDelete(DeleteBehavior.NoAction);
			// The self-reference to the original ticket uses NoAction because SQL Server rejects a
			// cascading foreign key that points back at its own table. Deleting a ticket that
			// others mark as their original fails until those links are cleared.
			b.HasOne(x => x.DuplicateOfTicket).WithMany().HasForeignKey(x => x.DuplicateOfTicketId).OnDelete(DeleteBehavior.NoAction);
			// AssigneeOperator is currently modelled by an application guid with no navigation set; the index above covers query paths.
			// InstalledRouter / InstalledConnectionDevice are left as raw guid columns pending the CPE-router migration (see U0028).
		});
		modelBuilder.Entity<TicketMessage>(b =>
		{
			// The message indexes cover listing a ticket's messages, an operator's messages and
			// time-ordered scans.
			b.HasIndex(x => x.TicketId);
			b.HasIndex(x => x.OperatorId);
			b.HasIndex(x => x.CreatedAtUtc);
			// Restrict: a ticket cannot be deleted while it has messages.
			b.HasOne(x => x.Ticket).WithMany().HasForeignKey(x => x.TicketId).OnDelete(DeleteBehavior.Restrict);
		});
		modelBuilder.Entity<TicketAttachment>(b =>
		{
			b.HasIndex(x => x.TicketId);
			b.HasIndex(x => x.TicketMessageId);
			// An attachment references both its ticket (Restrict) and optionally a message
			// (NoAction, exposed as TicketMessage.Attachments). Deleting either fails while
			// attachments still point at it.
			b.HasOne(x => x.Ticket).WithMany().HasForeignKey(x => x.TicketId).OnDelete(DeleteBehavior.Restrict);
			b.HasOne(x => x.TicketMessage).WithMany(x => x.Attachments).HasForeignKey(x => x.TicketMessageId).OnDelete(DeleteBehavior.NoAction);
		});
		modelBuilder.Entity<TicketLinkedEntity>(b =>
		{
			b.HasIndex(x => x.TicketId);
			// Links to other entities are stored as a type and id pair with no foreign key, so the
			// database does not check that the target exists, and deleting the target leaves the
			// link row in place.
			b.HasIndex(x => new { x.EntityType, x.EntityId });
			b.HasOne(x => x.Ticket).WithMany().HasForeignKey(x => x.TicketId).OnDelete(DeleteBehavior.Restrict);
		});
		modelBuilder.Entity<UpstreamTicket>(b =>
		{
			b.HasIndex(x => x.TicketId);
			b.HasIndex(x => x.ProviderAccountId);
			// Lookup index for finding a mirrored upstream ticket by provider account and upstream
			// id. It is not unique, so duplicates are not blocked at the database.
			b.HasIndex(x => new { x.ProviderAccountId, x.UpstreamTicketId });
			b.HasIndex(x => x.Status);
			b.HasIndex(x => x.LastPolledAtUtc);
			// Restrict: a local ticket cannot be deleted while an upstream mirror references it.
			b.HasOne(x => x.Ticket).WithMany().HasForeignKey(x => x.TicketId).OnDelete(DeleteBehavior.Restrict);
		});
		modelBuilder.Entity<UpstreamTicketMessage>(b =>
		{
			b.HasIndex(x => x.UpstreamTicketId);
			b.HasIndex(x => x.TicketMessageId);
			// Prevents two concurrent polls from both inserting a mirror for the same upstream wire entry.
			b.HasIndex(x => new { x.UpstreamTicketId, x.UpstreamMessageId }).IsUnique();
			// Deleting an upstream ticket cascades to its mirrored messages. The link to the local
			// TicketMessage is NoAction, so deleting a local message that a mirror references
			// fails.
			b.HasOne(x => x.UpstreamTicket).WithMany().HasForeignKey(x => x.UpstreamTicketId).OnDelete(DeleteBehavior.Cascade);
			b.HasOne(x => x.TicketMessage).WithMany().HasForeignKey(x => x.TicketMessageId).OnDelete(DeleteBehavior.NoAction);
		});
		modelBuilder.Entity<TicketNotificationRecipient>(b =>
		{
			// The unique index plus WithOne makes this a one-to-one with the operator: each
			// operator has at most one recipient row, and deleting the operator deletes it.
			b.HasIndex(x => x.OperatorId).IsUnique();
			b.HasOne(x => x.Operator).WithOne().HasForeignKey<TicketNotificationRecipient>(x => x.OperatorId).OnDelete(DeleteBehavior.Cascade);
		});
		modelBuilder.Entity<TicketingIntegration>(b =>
		{
			// One integration per type, provider account and provider combination.
			b.HasIndex(x => new { x.IntegrationType, x.ProviderAccountId, x.ProviderId }).IsUnique();
			// Restrict: a provider account cannot be deleted while an integration references it.
			b.HasOne(x => x.ProviderAccount).WithMany().HasForeignKey(x => x.ProviderAccountId).OnDelete(DeleteBehavior.Restrict);
		});
		modelBuilder.Entity<CannedResponse>(b =>
		{
			// ShortCode must be unique only among active rows that have a code. Two inactive
			// responses may share "greet", or an inactive and an active one may, but a second
			// active "greet" fails on insert or update.
			b.HasIndex(x => x.ShortCode).IsUnique().HasFilter("[IsActive] = 1 AND [ShortCode] IS NOT NULL");
			// Only one org-wide default per provider at a time; operator-scoped defaults may overlap.
			b.HasIndex(x => x.ProviderId).IsUnique().HasFilter("[IsDefault] = 1 AND [IsActive] = 1 AND [OperatorId] IS NULL");
			// Restrict: the provider account cannot be deleted while canned responses reference
			// it.
			b.HasOne(x => x.ProviderAccount).WithMany().HasForeignKey(x => x.ProviderAccountId).OnDelete(DeleteBehavior.Restrict);
		});
		modelBuilder.Entity<TicketTaggedUser>();
		modelBuilder.Entity<Resource>();
		modelBuilder.Entity<ResourcePropagation>(b =>
		{
			// Five-column composite suited to picking propagation work for a resource and step by
			// status, attempt count and next attempt time. Only queries that filter on
			// ResourceInstanceId first can seek on it.
			b.HasIndex(x => new { x.ResourceInstanceId, x.PipelineStep, x.Status, x.Attempts, x.NextAttemptAt });
			// Mints a single "newest pending ApplyBranding for this resource"; partial
			// filter to indexable rows + IsReapplyAll=0 only (reapply-all is overlapper-aware).
			b.HasIndex(x => new { x.ResourceInstanceId, x.PipelineStep, x.Status, x.IsReapplyAll });
		});

		modelBuilder.Entity<CarrierRateSheet>(b =>
		{
			// Maps a keyless read model onto a database view. EF cannot track or save these rows,
			// and migrations do not create or alter the view.
			b.ToView("VW_CARRIER_RATE_SHEET_OVERLAP_DIAGNOSTICS");
			b.HasNoKey();
		});
		// A subscription's overlapping carrier rate sheets, with the 'bad rate' bit that marks
		// a non-lowest-cost position (see U0039). Only the fields identifying a surviving
		// problem consumer and the carrier the bad-rate logic evaluated matter, so the
		// occupancy-time configuration is not persisted — labelled columns on the design-time
		// model keep that shape from generating drift against the live view.
		modelBuilder.Entity<CarrierRateEntry>(b =>
		{
			// Also a keyless view mapping. OccurredUtc reads from the view's Occurred column, so
			// the C# name and the view's column name differ on purpose.
			b.ToView("VW_CARRIER_RATE_SHEET_OVERLAP_OCCUPANCY");
			b.HasNoKey();
			b.Property(x => x.OccurredUtc).HasColumnName("Occurred");
		});
		modelBuilder.Entity<CallBundle>(b =>
		{
			b.HasComment("Defines a bundle of landline and mobile call allowances that can be sold on a price book and tied to a call rate card. Tables share the Commercial schema.");
		});
		modelBuilder.Entity<CallBundleAllowance>(b =>
		{
			b.HasComment("Defines the included landline and/or mobile call allowance amounts for a call bundle.");
			// The unique CallBundleId makes the allowance one-to-one with its bundle at the
			// database level; a second allowance row for the same bundle fails.
			b.HasIndex(x => x.CallBundleId).IsUnique();
		});
		modelBuilder.Entity<LineUsagePeriod>(b =>
		{
			b.HasComment("Stores the 31-day line usage period derived from call records, including whether a billing period had been identified and the total usage seconds used. Shared with the client usage portal; subscription is the central parent entity.");
			b.HasIndex(x => x.SubscriptionId);
			// Suits finding a subscription's period by its start and end bounds. SubscriptionId is
			// also indexed alone above.
			b.HasIndex(x => new { x.SubscriptionId, x.UtcStartPeriod, x.UtcEndPeriod });
			b.Property(x => x.UsedUtcUnixTimeSeconds).HasComment("The sum of call seconds that have occurred within the calculated period.");
			// Restrict: the row referenced by UsedSecondsForId cannot be deleted while usage
			// periods point at it.
			b.HasOne(x => x.UsedSecondsFor).WithMany().HasForeignKey(x => x.UsedSecondsForId).OnDelete(DeleteBehavior.Restrict);
		});
		modelBuilder.Entity<LineUsageAllowance>(b =>
		{
			b.HasComment("Defines the included usage seconds per call-status destination group for a line usage period. Shared with the client usage portal; subscription is the central parent entity.");
			b.HasIndex(x => x.LineUsagePeriodId);
			// Allowances are indexed by period alone and by period plus call status or plus
			// destination group, matching lookups within one period.
			b.HasIndex(x => new { x.LineUsagePeriodId, x.CallStatusId });
			b.HasIndex(x => new { x.LineUsagePeriodId, x.DestinationGroupId });
			// Both allowance references use Restrict, so a referenced total-usage row or
			// destination group cannot be deleted while allowances point at it.
			b.HasOne(x => x.TotalUsageFor).WithMany().HasForeignKey(x => x.TotalUsageForId).OnDelete(DeleteBehavior.Restrict);
			b.HasOne(x => x.DestinationGroup).WithMany().HasForeignKey(x => x.DestinationGroupId).OnDelete(DeleteBehavior.Restrict);
		});
		modelBuilder.Entity<DestinationGroup>(b =>
		{
			b.HasComment("Controls which destination group each organisation sees for a given call status, managed directly by the admin portal. Each organisation (or a sibling for distributors) binds to its own destination groups by setting a row here; StatusId and DestinationGroupId together identify a distinct mapping, so multiple rows can share the same StatusId across organisations. Tables share the Commercial schema.");
			b.HasIndex(x => x.DestinationGroupId);
			// One mapping row per organisation, status and destination group. The same status may
			// repeat across organisations or map to several groups within one organisation.
			b.HasIndex(x => new { x.OrganisationId, x.StatusId, x.DestinationGroupId }).IsUnique();
		});
		modelBuilder.Entity<DestinationGroupMapping>(b =>
		{
			b.HasComment("Maps an OCS destination code (derived from the leading edge of the dialled number) onto a client-facing destination group. Managed centrally by the admin portal so the mapping can be fine-tuned for any destination, including country-level and international overrides.");
			// The same OCS destination code may map to several groups, but not twice to the same
			// group.
			b.HasIndex(x => new { x.OcsDestinationCode, x.DestinationGroupId }).IsUnique();
			// Non-unique index for queries that select mappings by their RallyEpochUpdated value.
			b.HasIndex(x => x.RallyEpochUpdated);
		});
	}
}
