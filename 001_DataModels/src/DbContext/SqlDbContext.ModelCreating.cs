/*
 * Builds the Entity Framework Core model for the SQL Server schema. Identity and OpenIddict tables
 * come first. Then each entity group gets its relationships, delete behaviour, indexes,
 * discriminators, column sizes, check constraints and JSON-text list conversions. Statements run
 * top to bottom, and order matters: a loop past the middle sets every foreign key then in the
 * model to Restrict. Cascade, SetNull or NoAction named above that loop are replaced, while
 * relationships configured below it, including in the Configure helper calls, keep theirs.
 * Filtered unique indexes enforce one-live-row rules, and value comparers let in-place list edits
 * be saved.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using DataModels.EntityModels.Commercial;
using DataModels.EntityModels.NetworkAppliances;
using DataModels.EntityModels.PhoneSystemRouting;
using DataModels.EntityModels.Platform;
using DataModels.EntityModels.Platform.Acs;
using DataModels.EntityModels.Platform.CallingPoints;
using DataModels.EntityModels.Platform.Directories;
using DataModels.EntityModels.Platform.SystemModules;
using DataModels.EntityModels.Retail;
using DataModels.EntityModels.Support;
using DataModels.EntityModels.Voice;
using DataModels.Enums;
using Microsoft.AspNetCore.Identity;
using Microsoft.AspNetCore.Identity.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.ChangeTracking;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;
using ServerRole = DataModels.EntityModels.Platform.ServerRole;

namespace DataModels.DbContext
{
    /// <summary>
    /// Entity Framework Core database context for the SQL backed implementation.
    /// </summary>
    public partial class SqlDbContext : IdentityDbContext<IdentityUser>
    {
        /// <summary>
        /// EF Core runs this once per context type when it first builds the model, and caches the
        /// result. Steps apply in order, which is why the position of the Restrict loop decides
        /// which delete behaviours survive.
        /// </summary>
        protected override void OnModelCreating(ModelBuilder modelBuilder)
        {
            // Must stay first: it maps the ASP.NET Core Identity tables for IdentityUser, and
            // everything below builds on that model. Those Identity foreign keys are also reached
            // by the Restrict loop further down.
            base.OnModelCreating(modelBuilder);
            // Adds the OpenIddict application, authorization, scope and token entity types. Their
            // relationships already exist when the Restrict loop runs, so they also end up
            // Restrict.
            modelBuilder.UseOpenIddict();

            // CallRateCardEntries has no inverse navigation. Its key, RateCardId, is the same
            // property used by the CallRateCardEntry to RateCard relationship configured further
            // down, so changing either relationship's key or principal affects the other.
            modelBuilder.Entity<RateCardUpstream>()
                .HasMany(rc => rc.CallRateCardEntries)
                .WithOne()
                .HasForeignKey(crc => crc.RateCardId)
                .OnDelete(DeleteBehavior.Restrict);

            // Configure relations for PriceBook; Organisations is a calculated property and is ignored
            modelBuilder.Entity<PriceBook>()
                .Ignore(pb => pb.Organisations);

            // PriceBookId is optional: an organisation can exist with no price book linked, held
            // as null. Restrict means a price book cannot be deleted while any organisation points
            // at it.
            modelBuilder.Entity<Organisation>()
                .HasOne(o => o.PriceBook)
                .WithMany()
                .HasForeignKey(o => o.PriceBookId)
                .IsRequired(false)
                .OnDelete(DeleteBehavior.Restrict);

            // PriceBook points back at its own Organisation, so the two tables reference each
            // other. With cascade on either side SQL Server would see a cycle, hence Restrict both
            // ways; deleting either row needs the other's foreign key cleared or the row removed
            // first.
            modelBuilder.Entity<PriceBook>()
                .HasOne(pb => pb.Organisation)
                .WithMany()
                .HasForeignKey(pb => pb.OrganisationId)
                .OnDelete(DeleteBehavior.Restrict);

            // Retail portal — provisioning catalog and buyer accounts.
            modelBuilder.Entity<RetailBrand>(b =>
            {
                // Key is unique across every brand, so a lookup by key returns at most one brand,
                // and inserting a duplicate key fails in the database.
                b.HasIndex(x => x.Key).IsUnique();
                // Brands hold three Restrict links: the organisation and the voice and
                // connectivity price books cannot be deleted while a brand still names them.
                b.HasOne(x => x.Organisation).WithMany().HasForeignKey(x => x.OrganisationId).OnDelete(DeleteBehavior.Restrict);
                b.HasOne(x => x.VoicePriceBook).WithMany().HasForeignKey(x => x.VoicePriceBookId).OnDelete(DeleteBehavior.Restrict);
                b.HasOne(x => x.ConnectivityPriceBook).WithMany().HasForeignKey(x => x.ConnectivityPriceBookId).OnDelete(DeleteBehavior.Restrict);
            });
            // This retail block sits above the Restrict loop near the end of this method, like
            // every relationship configured before it. Its Cascade deletes are therefore turned
            // into Restrict there. Removing a brand or customer fails while its payment configs,
            // credentials, identities, passkeys or refresh tokens remain.
            modelBuilder.Entity<RetailBrandPaymentConfig>(b =>
            {
                // One config per provider per brand. With the filtered index below, brand 7 may
                // keep rows for two providers, but only one of them may have IsActive set.
                // Activating the second while the first is still active fails, so the first must
                // be deactivated first.
                b.HasIndex(x => new { x.RetailBrandId, x.Provider }).IsUnique();
                // At most one active config per brand.
                b.HasIndex(x => x.RetailBrandId).IsUnique().HasDatabaseName("IX_RetailBrandPaymentConfigs_OneActivePerBrand").HasFilter("[IsActive] = 1");
                b.HasOne(x => x.RetailBrand).WithMany(x => x.PaymentConfigs).HasForeignKey(x => x.RetailBrandId).OnDelete(DeleteBehavior.Cascade);
            });
            modelBuilder.Entity<RetailLead>(b =>
            {
                // Reference is unique, so each reference string identifies one lead across every
                // brand and organisation.
                b.HasIndex(x => x.Reference).IsUnique();
                // Column order matters: the index helps queries that filter on OrganisationId
                // first, then Status, and order or range by CreatedAtUtc. A query on Status alone
                // cannot seek on it.
                b.HasIndex(x => new { x.OrganisationId, x.Status, x.CreatedAtUtc });
                b.HasOne(x => x.RetailBrand).WithMany().HasForeignKey(x => x.RetailBrandId).OnDelete(DeleteBehavior.Restrict);
                b.HasOne(x => x.Organisation).WithMany().HasForeignKey(x => x.OrganisationId).OnDelete(DeleteBehavior.Restrict);
                // A lead may point at one price book entry; Restrict stops that entry being
                // deleted while leads reference it.
                b.HasOne(x => x.PriceBookEntry).WithMany().HasForeignKey(x => x.PriceBookEntryId).OnDelete(DeleteBehavior.Restrict);
            });
            modelBuilder.Entity<RetailCustomer>(b =>
            {
                // Email is unique within a brand only. The same address can register with two
                // brands, but a second sign-up with the same address under one brand fails on
                // insert.
                b.HasIndex(x => new { x.RetailBrandId, x.Email }).IsUnique();
                // The verification and reset tokens are indexed without a uniqueness rule, so a
                // presented token is found without a table scan. The schema itself does not stop
                // two customers holding the same token value.
                b.HasIndex(x => x.EmailVerificationToken);
                b.HasIndex(x => x.PasswordResetToken);
                b.HasOne(x => x.RetailBrand).WithMany().HasForeignKey(x => x.RetailBrandId).OnDelete(DeleteBehavior.Restrict);
            });
            modelBuilder.Entity<RetailCustomerCredential>(b =>
            {
                // Non-unique, so a customer may hold several credentials of one type; the index
                // serves fetching a customer's credentials by type.
                b.HasIndex(x => new { x.RetailCustomerId, x.CredentialType });
                b.HasOne(x => x.RetailCustomer).WithMany(c => c.Credentials).HasForeignKey(x => x.RetailCustomerId).OnDelete(DeleteBehavior.Cascade);
            });
            modelBuilder.Entity<RetailSsoIdentity>(b =>
            {
                // An external account, meaning a provider plus that provider's user id, can link
                // to one customer per brand. The same external account may link again under a
                // different brand.
                b.HasIndex(x => new { x.RetailBrandId, x.Provider, x.ProviderUserId }).IsUnique();
                b.HasOne(x => x.RetailBrand).WithMany().HasForeignKey(x => x.RetailBrandId).OnDelete(DeleteBehavior.Restrict);
                b.HasOne(x => x.RetailCustomer).WithMany(c => c.SsoIdentities).HasForeignKey(x => x.RetailCustomerId).OnDelete(DeleteBehavior.Cascade);
            });
            modelBuilder.Entity<RetailIapReceipt>(b =>
            {
                // A transaction id is stored once per provider, so submitting the same receipt
                // again fails on insert instead of creating a second record.
                b.HasIndex(x => new { x.Provider, x.TransactionId }).IsUnique();
                // Non-unique: several receipts may share an original transaction id, and this
                // index fetches them together.
                b.HasIndex(x => new { x.Provider, x.OriginalTransactionId });
                b.HasOne(x => x.RetailBrand).WithMany().HasForeignKey(x => x.RetailBrandId).OnDelete(DeleteBehavior.Restrict);
            });
            modelBuilder.Entity<RetailPendingClaim>(b =>
            {
                // IsClaimed is not stored. LINQ queries sent to the database cannot filter on it
                // and must use the stored columns instead.
                b.Ignore(x => x.IsClaimed);
                // ClaimToken is unique, so a token resolves to one pending claim. The provider
                // subscription pair below is unique too, so a provider subscription can be pending
                // claim only once.
                b.HasIndex(x => x.ClaimToken).IsUnique();
                b.HasIndex(x => new { x.Provider, x.ProviderSubscriptionId }).IsUnique();
                b.HasOne(x => x.RetailBrand).WithMany().HasForeignKey(x => x.RetailBrandId).OnDelete(DeleteBehavior.Restrict);
                // The reserved subscription and the claiming customer are Restrict links: neither
                // can be deleted while a pending claim refers to it.
                b.HasOne(x => x.ReservedSubscription).WithMany().HasForeignKey(x => x.ReservedSubscriptionId).OnDelete(DeleteBehavior.Restrict);
                b.HasOne(x => x.ClaimedByCustomer).WithMany().HasForeignKey(x => x.ClaimedByCustomerId).OnDelete(DeleteBehavior.Restrict);
            });
            modelBuilder.Entity<RetailPasskeyCredential>(b =>
            {
                // CredentialId is unique across all customers and brands, so the same passkey
                // credential id cannot be registered twice.
                b.HasIndex(x => x.CredentialId).IsUnique();
                b.HasOne(x => x.RetailCustomer).WithMany(c => c.PasskeyCredentials).HasForeignKey(x => x.RetailCustomerId).OnDelete(DeleteBehavior.Cascade);
            });
            // The remaining retail entities, with their indexes and relationships.
            // ── Retail refresh-token indexes ──────────────────────────────────────────
            modelBuilder.Entity<RetailRefreshToken>(b =>
            {
                // Token is unique for lookup on refresh. The composite index matches finding one
                // customer's tokens by revoked and used flags and expiry. For example, the live
                // tokens of customer 42 have IsRevoked = 0, IsUsed = 0 and ExpiresAtUtc later than
                // now.
                b.HasIndex(x => x.Token).IsUnique();
                b.HasIndex(x => new { x.RetailCustomerId, x.IsRevoked, x.IsUsed, x.ExpiresAtUtc });

                // FK constraint — RetailCustomer must exist before a refresh token can be inserted
                b.HasOne(x => x.RetailCustomer)
                    .WithMany()
                    .HasForeignKey(x => x.RetailCustomerId)
                    .OnDelete(DeleteBehavior.Cascade);

                // Self-referential FK — links a rotated token to its replacement
                b.HasOne(x => x.ReplacedByToken)
                    .WithMany()
                    .HasForeignKey(x => x.ReplacedByTokenId)
                    .OnDelete(DeleteBehavior.NoAction);
            });
            // ── Retail subscription indexes ───────────────────────────────────────────
            modelBuilder.Entity<RetailSubscription>(b =>
            {
                // Idempotency guard — same invoice/charge from Stripe = one DB row.
                // Filtered index: enforces uniqueness only for non-null ProviderSubscriptionId values.
                b.HasIndex(x => new { x.RetailBrandId, x.ProviderSubscriptionId })
                    .IsUnique()
                    .HasFilter("[ProviderSubscriptionId] IS NOT NULL");

                // FK → RetailBrand (org) must exist before subscription
                b.HasOne(x => x.RetailBrand)
                    .WithMany()
                    .HasForeignKey(x => x.RetailBrandId)
                    .OnDelete(DeleteBehavior.Restrict);

                // FK → RetailCustomer must exist before subscription.
                b.HasOne(x => x.RetailCustomer)
                    .WithMany(c => c.Subscriptions)
                    .HasForeignKey(x => x.RetailCustomerId)
                    .OnDelete(DeleteBehavior.Restrict);

                // FK → RetailVoucher must exist when a voucher is referenced
                b.HasOne(x => x.RetailVoucher)
                    .WithMany()
                    .HasForeignKey(x => x.RetailVoucherId)
                    .OnDelete(DeleteBehavior.Restrict);

                // Single-column indexes serve lookup by service and by status. A customer-first
                // pair serves listing one customer's subscriptions in a given status.
                b.HasIndex(x => x.ServiceId);
                b.HasIndex(x => x.Status);
                b.HasIndex(x => new { x.RetailCustomerId, x.Status });
            });
            // ── Retail voucher indexes ────────────────────────────────────────────────
            modelBuilder.Entity<RetailVoucher>(b =>
            {
                // Codes are unique within a brand only, so two brands can each issue a code with
                // the same text.
                b.HasIndex(x => new { x.RetailBrandId, x.Code }).IsUnique();

                b.HasOne(x => x.RetailBrand)
                    .WithMany()
                    .HasForeignKey(x => x.RetailBrandId)
                    .OnDelete(DeleteBehavior.Restrict);
            });
            // ── Retail voucher usage indexes ──────────────────────────────────────────
            modelBuilder.Entity<RetailVoucherUsage>(b =>
            {
                // FK → voucher
                b.HasOne(x => x.RetailVoucher)
                    .WithMany(v => v.Usages)
                    .HasForeignKey(x => x.RetailVoucherId)
                    .OnDelete(DeleteBehavior.Restrict);

                // FK → subscription — must exist before usage is recorded
                b.HasOne(x => x.RetailSubscription)
                    .WithMany()
                    .HasForeignKey(x => x.RetailSubscriptionId)
                    .OnDelete(DeleteBehavior.Restrict);

                // FK → customer — must exist before usage is recorded
                b.HasOne(x => x.RetailCustomer)
                    .WithMany()
                    .HasForeignKey(x => x.RetailCustomerId)
                    .OnDelete(DeleteBehavior.Restrict);

                // Indexes on the voucher and customer keys make usages cheap to count or list by
                // either. They impose no uniqueness, so the schema alone does not limit how often
                // one customer uses one voucher.
                b.HasIndex(x => x.RetailVoucherId);
                b.HasIndex(x => x.RetailCustomerId);
            });
            // ── Retail checkout attempt indexes ───────────────────────────────────────
            modelBuilder.Entity<RetailCheckoutAttempt>(b =>
            {
                // Primary recovery lookup — filter by email for resume prompt
                b.HasIndex(x => x.Email);

                // Idempotency from Stripe confirmation — one row per session
                b.HasIndex(x => x.ProviderSessionId)
                    .IsUnique()
                    .HasFilter("[ProviderSessionId] IS NOT NULL");

                // Worker query: find incomplete attempts with no recovery email sent
                b.HasIndex(x => new { x.IsCompleted, x.RecoveryEmailSent });

                // Purge old attempts
                b.HasIndex(x => x.CreatedAtUtc);

                // Recovery token lookup — filtered so null tokens (pre-completion rows) don't violate uniqueness
                b.HasIndex(x => x.RecoveryToken)
                    .IsUnique()
                    .HasFilter("[RecoveryToken] IS NOT NULL");

                // FK → RetailBrand (brand)
                b.HasOne(x => x.RetailBrand)
                    .WithMany()
                    .HasForeignKey(x => x.RetailBrandId)
                    .OnDelete(DeleteBehavior.Restrict);
            });
            // ── Retail webhook log indexes ────────────────────────────────────────────
            modelBuilder.Entity<RetailWebhookLog>(b =>
            {
                // Dedupe guard — Stripe retries webhooks on 5xx; same event_id must
                // return 200 without re-processing. Pattern matches RetailSubscription.
                b.HasIndex(x => new { x.Provider, x.EventId })
                    .IsUnique();

                // Audit queries and replay-window eviction order on this column.
                b.HasIndex(x => x.ReceivedAtUtc);

                // FK → RetailBrand
                b.HasOne(x => x.RetailBrand)
                    .WithMany()
                    .HasForeignKey(x => x.RetailBrandId)
                    .OnDelete(DeleteBehavior.Restrict);
            });

            // PriceBook and CallRateCard share the RateCards table
            modelBuilder.Entity<PriceBook>()
                .ToTable("RateCards");

            // OrganisationCallRateCard join entity relationships
            modelBuilder.Entity<OrganisationCallRateCard>()
                .HasOne(ocrc => ocrc.Organisation)
                .WithMany(o => o.CallRateCardAssignments)
                .HasForeignKey(ocrc => ocrc.OrganisationId)
                .OnDelete(DeleteBehavior.Restrict);

            // The assignment row has three Restrict links: the assigned organisation above, the
            // rate card here and AssignedByOrganisation below. Two of them point at Organisation,
            // so cascading both would give SQL Server two delete paths into this table.
            modelBuilder.Entity<OrganisationCallRateCard>()
                .HasOne(ocrc => ocrc.CallRateCard)
                .WithMany(crc => crc.OrganisationAssignments)
                .HasForeignKey(ocrc => ocrc.CallRateCardId)
                .OnDelete(DeleteBehavior.Restrict);

            modelBuilder.Entity<OrganisationCallRateCard>()
                .HasOne(ocrc => ocrc.AssignedByOrganisation)
                .WithMany()
                .HasForeignKey(ocrc => ocrc.AssignedByOrganisationId)
                .OnDelete(DeleteBehavior.Restrict);

            // A call rate card belongs to an organisation; Restrict keeps the organisation from
            // being deleted while it owns rate cards.
            modelBuilder.Entity<CallRateCard>()
                .HasOne(crc => crc.Organisation)
                .WithMany()
                .HasForeignKey(crc => crc.OrganisationId)
                .OnDelete(DeleteBehavior.Restrict);

            modelBuilder.Entity<CallRateCard>()
                .ToTable("RateCards");

            modelBuilder.Entity<CallRateCardEntry>()
                .HasOne(c => c.RateCard)
                .WithMany()
                .HasForeignKey(c => c.RateCardId)
                .OnDelete(DeleteBehavior.Restrict);

            // Configure Organisation relationships
            modelBuilder.Entity<Organisation>()
                .HasMany(o => o.ChildOrganisations)
                .WithOne(o => o.ParentOrganisation)
                .HasForeignKey(o => o.ParentOrganisationId)
                .OnDelete(DeleteBehavior.Restrict);
            
            // Configure Services relationship
            modelBuilder.Entity<Organisation>()
                .HasMany(o => o.Services)
                .WithOne(s => s.Organisation)
                .HasForeignKey(s => s.OrganisationId)
                .OnDelete(DeleteBehavior.Restrict); // Prevent deletion if services exist
            
            // Configure ServiceProductType relationship for Service
            modelBuilder.Entity<Service>()
                .HasOne(s => s.ServiceProductType)
                .WithMany()
                .HasForeignKey(s => s.ServiceProductTypeId)
                .OnDelete(DeleteBehavior.Restrict);

            // Configure Addons relationships

            // ── Commercial: Addon hierarchy — TPH with addon-type discriminator
            modelBuilder.Entity<Addon>(entity =>
            {
                // Addon and its four subtypes share one table, told apart by the string in the
                // AddonType column. Columns for subtype-only properties, such as IpAllocationType
                // or Manufacturer, are nullable there because rows of other subtypes leave them
                // empty. Changing a discriminator string leaves existing rows with the old value,
                // so it needs a data update too.
                entity.HasKey(e => e.Id);

                // Sku is required and capped at 100 characters. Its index further down is not
                // unique, so two addons can carry the same SKU.
                entity.Property(e => e.Sku)
                    .IsRequired()
                    .HasMaxLength(100);

                entity.Property(e => e.Name)
                    .IsRequired()
                    .HasMaxLength(200);

                entity.Property(e => e.Description)
                    .HasMaxLength(1000);

                // TPH discriminator
                entity.HasDiscriminator<string>("AddonType")
                    .HasValue<SimpleAddon>("SimpleAddon")
                    .HasValue<IpAddon>("IpAddon")
                    .HasValue<HardwareAddon>("HardwareAddon")
                    .HasValue<ManagedRouterAddon>("ManagedRouterAddon");

                // Indexes
                entity.HasIndex(e => e.Sku);

                // This index holds only rows with IsDeleted = 0, so it serves queries over live
                // addons and skips soft-deleted ones. The Organisation and AddonGroup links that
                // follow use NoAction and SetNull, but the Restrict loop later in this method
                // turns both into Restrict. Deleting an addon group therefore fails while addons
                // are still in it.
                entity.HasIndex(e => e.IsDeleted)
                    .HasFilter("[IsDeleted] = 0");

                // FK to Organisation (nullable = platform-level addon)
                entity.HasOne(e => e.Organisation)
                    .WithMany()
                    .HasForeignKey(e => e.OrganisationId)
                    .OnDelete(DeleteBehavior.NoAction);

                // FK to AddonGroup (nullable)
                entity.HasOne(e => e.AddonGroup)
                    .WithMany(ag => ag.Addons)
                    .HasForeignKey(e => e.AddonGroupId)
                    .OnDelete(DeleteBehavior.SetNull);
            });

            // IpAddon-specific config
            modelBuilder.Entity<IpAddon>(entity =>
            {
                // Lives in the shared addon table, so this column is null for rows of every other
                // subtype.
                entity.Property(e => e.IpAllocationType)
                    .HasMaxLength(50);
            });

            // HardwareAddon-specific config
            modelBuilder.Entity<HardwareAddon>(entity =>
            {
                entity.Property(e => e.Manufacturer)
                    .HasMaxLength(100);

                entity.Property(e => e.ModelNumber)
                    .HasMaxLength(100);
            });

            // ManagedRouterAddon-specific config
            modelBuilder.Entity<ManagedRouterAddon>(entity =>
            {
                entity.Property(e => e.DefaultFirmwareVersion)
                    .HasMaxLength(50);
            });

            // AddonAvailability — unique constraint on (AddonId, ServiceProductTypeId)
            modelBuilder.Entity<AddonAvailability>(entity =>
            {
                // AddonAvailability links an addon to a product type. The unique index at the end
                // allows each pair once, so adding addon 5 to product type 9 a second time fails
                // on insert.
                entity.HasKey(e => e.Id);

                // Both links are Cascade here, but the Restrict loop later replaces that. An addon
                // or product type cannot be deleted while availability rows still name it.
                entity.HasOne(aa => aa.Addon)
                    .WithMany(a => a.AddonAvailabilities)
                    .HasForeignKey(aa => aa.AddonId)
                    .OnDelete(DeleteBehavior.Cascade);

                entity.HasOne(aa => aa.ServiceProductType)
                    .WithMany(spt => spt.AddonAvailabilities)
                    .HasForeignKey(aa => aa.ServiceProductTypeId)
                    .OnDelete(DeleteBehavior.Cascade);

                entity.HasIndex(aa => new { aa.AddonId, aa.ServiceProductTypeId })
                    .IsUnique();
            });

            // AddonGroup
            modelBuilder.Entity<AddonGroup>(entity =>
            {
                // Name and NoSelectionLabel are required, so both map to NOT NULL columns of at
                // most 200 characters; Description is optional, up to 1000.
                entity.HasKey(e => e.Id);

                entity.Property(e => e.Name)
                    .IsRequired()
                    .HasMaxLength(200);

                entity.Property(e => e.Description)
                    .HasMaxLength(1000);

                entity.Property(e => e.NoSelectionLabel)
                    .IsRequired()
                    .HasMaxLength(200);
            });

            // AddonGroupAvailability
            modelBuilder.Entity<AddonGroupAvailability>(entity =>
            {
                // Unlike AddonAvailability, the index on (AddonGroupId, ServiceProductTypeId) is
                // not unique, so a group may have several availability rows for one product type.
                entity.HasKey(e => e.Id);

                entity.HasOne(aga => aga.AddonGroup)
                    .WithMany(ag => ag.GroupAvailabilities)
                    .HasForeignKey(aga => aga.AddonGroupId)
                    .OnDelete(DeleteBehavior.Cascade);

                entity.HasOne(aga => aga.ServiceProductType)
                    .WithMany()
                    .HasForeignKey(aga => aga.ServiceProductTypeId)
                    .OnDelete(DeleteBehavior.Cascade);

                // OrderTypesJson is held as text of at most 500 characters; nothing in this model
                // parses it.
                entity.Property(e => e.OrderTypesJson)
                    .HasMaxLength(500);

                entity.HasIndex(e => new { e.AddonGroupId, e.ServiceProductTypeId });
            });

            // ── Platform: ServiceAddon hierarchy (TPH) + indexes ──────────────────────
            modelBuilder.Entity<ServiceAddon>(entity =>
            {
                // Service addons follow the same single-table pattern as addons, with the type in
                // ServiceAddonType. The filtered unique index at the end allows one active row per
                // addon per service. Service 10 may keep two inactive rows for addon 3 plus one
                // active one, but a second active row fails until the first has IsActive = 0.
                entity.HasKey(e => e.Id);

                // The two snapshot amounts keep two decimal places, with up to sixteen digits
                // before the point.
                entity.Property(e => e.RecurringChargeSnapshot)
                    .HasColumnType("decimal(18,2)");

                entity.Property(e => e.SetupFeeSnapshot)
                    .HasColumnType("decimal(18,2)");

                // MetadataJson is unbounded nvarchar text. The Service Cascade and Addon NoAction
                // links that follow both become Restrict in the loop later in this method, so a
                // service with addon rows cannot be deleted until they are removed.
                entity.Property(e => e.MetadataJson)
                    .HasColumnType("nvarchar(max)");

                // TPH discriminator
                entity.HasDiscriminator<string>("ServiceAddonType")
                    .HasValue<SimpleServiceAddon>("SimpleServiceAddon")
                    .HasValue<IpAddressServiceAddon>("IpAddressServiceAddon")
                    .HasValue<HardwareServiceAddon>("HardwareServiceAddon")
                    .HasValue<ManagedRouterServiceAddon>("ManagedRouterServiceAddon");

                // FK to Service
                entity.HasOne(sa => sa.Service)
                    .WithMany(s => s.ServiceAddons)
                    .HasForeignKey(sa => sa.ServiceId)
                    .OnDelete(DeleteBehavior.Cascade);

                // FK to Addon
                entity.HasOne(sa => sa.Addon)
                    .WithMany()
                    .HasForeignKey(sa => sa.AddonId)
                    .OnDelete(DeleteBehavior.NoAction);

                // Unique filtered index — a Service can only have one active instance of each Addon
                entity.HasIndex(sa => new { sa.ServiceId, sa.AddonId })
                    .IsUnique()
                    .HasFilter("[IsActive] = 1");
            });

            // IpAddressServiceAddon-specific config and filtered index
            modelBuilder.Entity<IpAddressServiceAddon>(entity =>
            {
                // 45 characters is the longest text form of an IPv6 address with an embedded IPv4
                // part, so any IPv4 or IPv6 address fits. Gateway below uses the same limit.
                entity.Property(e => e.IpAddress)
                    .HasMaxLength(45);

                entity.Property(e => e.SubnetMask)
                    .HasMaxLength(20);

                entity.Property(e => e.Gateway)
                    .HasMaxLength(45);

                // DnsServers is a single text column of up to 200 characters, so several servers
                // must be packed into one string.
                entity.Property(e => e.DnsServers)
                    .HasMaxLength(200);

                entity.Property(e => e.IpType)
                    .HasMaxLength(50);

                // Secondary lookup index on IpAddress
                entity.HasIndex(sa => sa.IpAddress)
                    .HasFilter("[IpAddress] IS NOT NULL");
            });

            // HardwareServiceAddon-specific indexes
            modelBuilder.Entity<HardwareServiceAddon>(entity =>
            {
                // Serial number and MAC address each get a filtered lookup index further down that
                // skips nulls, so devices without them add nothing to those indexes.
                entity.Property(e => e.SerialNumber)
                    .HasMaxLength(100);

                // 17 characters fits a MAC address written as six two-digit hex pairs with five
                // separators: 6 × 2 + 5 = 17.
                entity.Property(e => e.MacAddress)
                    .HasMaxLength(17);

                entity.Property(e => e.FirmwareVersion)
                    .HasMaxLength(50);

                entity.Property(e => e.PhysicalLocation)
                    .HasMaxLength(200);

                entity.Property(e => e.DeviceStatus)
                    .HasMaxLength(50);

                // Secondary lookup index on SerialNumber
                entity.HasIndex(sa => sa.SerialNumber)
                    .HasFilter("[SerialNumber] IS NOT NULL");

                // Secondary lookup index on MacAddress
                entity.HasIndex(sa => sa.MacAddress)
                    .HasFilter("[MacAddress] IS NOT NULL");
            });

            // ManagedRouterServiceAddon-specific config
            modelBuilder.Entity<ManagedRouterServiceAddon>(entity =>
            {
                // These columns exist only for ManagedRouterServiceAddon rows of the shared
                // service addon table and stay null for other subtypes.
                entity.Property(e => e.AcsUrl)
                    .HasMaxLength(500);

                entity.Property(e => e.AcsUsername)
                    .HasMaxLength(100);

                entity.Property(e => e.AcsPasswordHash)
                    .HasMaxLength(500);

                entity.Property(e => e.ConfigurationJson)
                    .HasColumnType("nvarchar(max)");

                entity.Property(e => e.LanSubnet)
                    .HasMaxLength(50);

                // Same 45-character limit as IpAddress, enough for any IPv6 text form.
                entity.Property(e => e.WanIpAddress)
                    .HasMaxLength(45);
            });

            // A price book entry prices exactly one thing. The check constraint below allows three
            // shapes: ServiceProductTypeId alone, AddonId alone, or EthernetMatchCriteria alone.
            // An entry with ServiceProductTypeId 4 and AddonId 9 both set fails the constraint, as
            // does one with all three null.
            modelBuilder.Entity<PriceBookEntry>(entity =>
            {
                // The Addon link here is NoAction and the RestrictedOrganisations link below is
                // Cascade. The Restrict loop later turns both into Restrict, so an entry with
                // restriction rows cannot be deleted until those rows are removed.
                entity.HasOne(pbe => pbe.Addon)
                    .WithMany(a => a.PriceBookEntries)
                    .HasForeignKey(pbe => pbe.AddonId)
                    .OnDelete(DeleteBehavior.NoAction);

                entity.HasMany(pbe => pbe.RestrictedOrganisations)
                    .WithOne(r => r.PriceBookEntry)
                    .HasForeignKey(r => r.PriceBookEntryId)
                    .OnDelete(DeleteBehavior.Cascade);

                // Enforce XOR: exactly one of ServiceProductTypeId, AddonId, EthernetMatchCriteria
                entity.ToTable(t => t.HasCheckConstraint(
                    "CK_PriceBookEntries_ServiceProductOrAddon",
                    "([ServiceProductTypeId] IS NOT NULL AND [AddonId] IS NULL AND [EthernetMatchCriteria] IS NULL) OR " +
                    "([ServiceProductTypeId] IS NULL AND [AddonId] IS NOT NULL AND [EthernetMatchCriteria] IS NULL) OR " +
                    "([ServiceProductTypeId] IS NULL AND [AddonId] IS NULL AND [EthernetMatchCriteria] IS NOT NULL)"));
            });

            // A restriction row ties one entry to one organisation. The unique index allows each
            // pair once, and Restrict stops an organisation being deleted while it is named in
            // restrictions.
            modelBuilder.Entity<PriceBookEntryOrganisationRestriction>(entity =>
            {
                entity.HasOne(r => r.Organisation)
                    .WithMany(o => o.PriceBookEntryRestrictions)
                    .HasForeignKey(r => r.OrganisationId)
                    .OnDelete(DeleteBehavior.Restrict);

                entity.HasIndex(r => new { r.PriceBookEntryId, r.OrganisationId })
                    .IsUnique()
                    .HasDatabaseName("IX_PriceBookEntryOrgRestrictions_EntryId_OrganisationId");
            });

            //FK for SupplementaryBroadbandCoverage, without a navigation property on coverage side (to satisfy the organisation delete cascade),
            //and with a unique index on the cache key (CarrierCode + Uprn).
            modelBuilder.Entity<SupplementaryBroadbandCoverage>(entity =>
            {
                // Unique index on the cache key (CarrierCode + Uprn)
                entity.HasIndex(e => new { e.CarrierCode, e.Uprn })
                    .IsUnique();

                // FK with no navigation property on the SupplementaryBroadbandCoverage side
                // (required because organisation delete cascade would create a hugh chain of dependencies otherwise that would prevent the delete.)
                entity.HasOne(e => e.Organisation)
                    .WithMany()
                    .HasForeignKey(e => e.OrganisationId)
                    .OnDelete(DeleteBehavior.Restrict);
            });

            // BroadbandLine relations
            modelBuilder.Entity<BroadbandLine>()
                .HasOne(b => b.SupplierRelationshipOrganisation)
                .WithMany()
                .HasForeignKey(b => b.SupplierRelationshipOrganisationId)
                .OnDelete(DeleteBehavior.Restrict);

            // The carrier, API integration and connectivity order links on broadband lines are all
            // Restrict: none of those rows can be deleted while a line points at it.
            modelBuilder.Entity<BroadbandLine>()
                .HasOne(b => b.Carrier)
                .WithMany()
                .HasForeignKey(b => b.CarrierId)
                .OnDelete(DeleteBehavior.Restrict);

            modelBuilder.Entity<BroadbandLine>()
                .HasOne(b => b.CarrierApiIntegration)
                .WithMany()
                .HasForeignKey(b => b.CarrierApiIntegrationId)
                .OnDelete(DeleteBehavior.Restrict);


            modelBuilder.Entity<BroadbandLine>()
                .HasOne(b => b.ConnectivityOrder)
                .WithMany()
                .HasForeignKey(b => b.ConnectivityOrderId)
                .OnDelete(DeleteBehavior.Restrict);

            // EthernetLine relations
            modelBuilder.Entity<EthernetLine>()
                .HasOne(e => e.CarrierRelationshipOrganisation)
                .WithMany()
                .HasForeignKey(e => e.CarrierRelationshipOrganisationId)
                .OnDelete(DeleteBehavior.Restrict);

            // Ethernet lines follow the same pattern and add a network device link. A carrier,
            // device, integration or order in use by a line cannot be deleted.
            modelBuilder.Entity<EthernetLine>()
                .HasOne(e => e.Carrier)
                .WithMany()
                .HasForeignKey(e => e.CarrierId)
                .OnDelete(DeleteBehavior.Restrict);

            modelBuilder.Entity<EthernetLine>()
                .HasOne(e => e.NetworkDevice)
                .WithMany()
                .HasForeignKey(e => e.NetworkDeviceId)
                .OnDelete(DeleteBehavior.Restrict);

            modelBuilder.Entity<EthernetLine>()
                .HasOne(e => e.CarrierApiIntegration)
                .WithMany()
                .HasForeignKey(e => e.CarrierApiIntegrationId)
                .OnDelete(DeleteBehavior.Restrict);

            modelBuilder.Entity<EthernetLine>()
                .HasOne(e => e.ConnectivityOrder)
                .WithMany()
                .HasForeignKey(e => e.ConnectivityOrderId)
                .OnDelete(DeleteBehavior.Restrict);


            // ServicePricing holds a price for one service and one organisation. The unique index
            // below allows one row per pair, so a second price for service 12 and organisation 3
            // fails on insert.
            modelBuilder.Entity<ServicePricing>()
                .HasOne(p => p.Service)
                .WithMany()
                .HasForeignKey(p => p.ServiceId)
                .OnDelete(DeleteBehavior.Restrict);

            modelBuilder.Entity<ServicePricing>()
                .HasOne(p => p.Organisation)
                .WithMany()
                .HasForeignKey(p => p.OrganisationId)
                .OnDelete(DeleteBehavior.Restrict);

            modelBuilder.Entity<ServicePricing>()
                .HasIndex(p => new { p.ServiceId, p.OrganisationId })
                .IsUnique()
                .HasDatabaseName("IX_ServicePricings_ServiceId_OrganisationId");

            // Configure MeteredService relationship
            modelBuilder.Entity<MeteredService>()
                .HasOne(m => m.RelatedService)
                .WithMany()
                .HasForeignKey(m => m.RelatedServiceId)
                .OnDelete(DeleteBehavior.Restrict);

            // CallDetailRecord, Recording, AccountTransaction, Invoice, CallCharge
            // use Azure Table Storage for persistence, so EF Core must not map them to SQL tables.
            modelBuilder.Ignore<AccountTransaction>();
            // Ignored types get no table in this model.
            modelBuilder.Ignore<CallCharge>();
            modelBuilder.Ignore<Invoice>();
            modelBuilder.Ignore<CallDetailRecord>();
            modelBuilder.Ignore<Recording>();

            // Configure HardwareOrder relationships
            modelBuilder.Entity<HardwareOrder>()
                .HasOne(ho => ho.OrganisationOrderedBy)
                .WithMany()
                .HasForeignKey(ho => ho.OrganisationOrderedById)
                .OnDelete(DeleteBehavior.Restrict);

            // A hardware order has two organisation links, one for who ordered and one for whom it
            // was ordered. Both point at Organisation, so both stay Restrict to avoid two cascade
            // paths into one table.
            modelBuilder.Entity<HardwareOrder>()
                .HasOne(ho => ho.OrganisationOrderedFor)
                .WithMany()
                .HasForeignKey(ho => ho.OrganisationOrderedForId)
                .OnDelete(DeleteBehavior.Restrict);

            // Configure PstnNumberAllocation relationships

            modelBuilder.Entity<PstnNumberAllocation>()
                .HasOne(p => p.AllocatedTo)
                .WithMany(o => o.PstnNumberAllocations)
                    .HasForeignKey(p => p.AllocatedToId)
                .OnDelete(DeleteBehavior.Restrict);

            // AllocatedBy is the second organisation link on a number allocation, next to
            // AllocatedTo above; both are Restrict.
            modelBuilder.Entity<PstnNumberAllocation>()
                .HasOne(p => p.AllocatedBy)
                .WithMany()
                .HasForeignKey(p => p.AllocatedById)
                .OnDelete(DeleteBehavior.Restrict);

            // The configuration below lets one allocation serve many extensions, single lines and
            // phone systems as DDI or outbound presentation number, and feed entry point blocks.
            // Each link is optional and Restrict, so a number still in any role cannot be deleted.
            // Extension.DDIId is also unique where not null, so a number is the DDI of at most one
            // extension. Without that filter, SQL Server would allow only one extension with no
            // DDI.
            modelBuilder.Entity<PstnNumberAllocation>()
                .ToTable("PstnNumberAllocations");



            // Configure Extension to DDI relationship
            modelBuilder.Entity<Extension>()
                .HasOne(e => e.DDI)
                .WithMany()
                .HasForeignKey(e => e.DDIId)
                .OnDelete(DeleteBehavior.Restrict);

            // Create unique index on DDIId to enforce one extension per DDI
            modelBuilder.Entity<Extension>()
                .HasIndex(e => e.DDIId)
                .IsUnique()
                .HasFilter("[DDIId] IS NOT NULL"); // Only enforce uniqueness when DDIId is not null

            // Configure Extension to ExtensionVoicemail relationship
            modelBuilder.Entity<Extension>()
                .HasOne(e => e.Voicemail)
                .WithOne(ev => (Extension)ev.CallingPoint)
                .HasForeignKey<Extension>(e => e.ExtensionVoicemailId)
                .IsRequired(false)
                .OnDelete(DeleteBehavior.Restrict);

            // Configure SingleLine to ExtensionVoicemail relationship
            modelBuilder.Entity<SingleLine>()
                .HasOne(sl => sl.Voicemail)
                .WithOne(ev => (SingleLine)ev.CallingPoint)
                .HasForeignKey<SingleLine>(sl => sl.VoicemailId)
                .IsRequired(false)
                .OnDelete(DeleteBehavior.Restrict);

            // Configure SingleLine to Domain relationship
            modelBuilder.Entity<SingleLine>()
                .HasOne(sl => sl.Domain)
                .WithMany(d => d.SingleLines)
                .HasForeignKey(sl => sl.DomainId)
                .IsRequired(true)
                .OnDelete(DeleteBehavior.Restrict);

            // Configure PstnNumberAllocation to Extensions relationship
            modelBuilder.Entity<PstnNumberAllocation>()
                .HasMany(pna => pna.ExtensionsUsingAsDDI)
                .WithOne(e => e.DDI)
                .HasForeignKey(e => e.DDIId)
                .IsRequired(false)
                .OnDelete(DeleteBehavior.Restrict);

            // Configure PstnNumberAllocation to Extensions (OutboundNumber) relationship
            modelBuilder.Entity<PstnNumberAllocation>()
                .HasMany(pna => pna.ExtensionsUsingAsOutboundNumber)
                .WithOne(e => e.OutboundPresentationNumber)
                .HasForeignKey(e => e.OutboundPresentationNumberId)
                .IsRequired(false)
                .OnDelete(DeleteBehavior.Restrict);

            // Configure PstnNumberAllocation to PhoneSystems (DefaultOutboundPresentationNumber) relationship
            modelBuilder.Entity<PstnNumberAllocation>()
                .HasMany(pna => pna.PhoneSystemsUsingAsDefaultOutbound)
                .WithOne(ps => ps.DefaultOutboundPresentationNumber)
                .HasForeignKey(ps => ps.DefaultOutboundPresentationNumberId)
                .IsRequired(false)
                .OnDelete(DeleteBehavior.Restrict);

            // Configure PstnNumberAllocation to SingleLines (DDI) relationship
            modelBuilder.Entity<PstnNumberAllocation>()
                .HasMany(pna => pna.SingleLinesUsingAsDDI)
                .WithOne(sl => sl.DDI)
                .HasForeignKey(sl => sl.DDIId)
                .IsRequired(false)
                .OnDelete(DeleteBehavior.Restrict);

            // Configure PstnNumberAllocation to SingleLines (OutboundNumber) relationship
            modelBuilder.Entity<PstnNumberAllocation>()
                .HasMany(pna => pna.SingleLinesUsingAsOutboundNumber)
                .WithOne(sl => sl.OutboundPresentationNumber)
                .HasForeignKey(sl => sl.OutboundPresentationNumberId)
                .IsRequired(false)
                .OnDelete(DeleteBehavior.Restrict);

            // Configure PstnNumberAllocation to EntryPointBlocks relationship
            modelBuilder.Entity<PstnNumberAllocation>()
                .HasMany(pna => pna.EntryPointBlocks)
                .WithOne(epb => epb.PstnNumberAllocation)
                .HasForeignKey(epb => epb.PstnNumberAllocationId)
                .IsRequired(false)
                .OnDelete(DeleteBehavior.Restrict);

            // Configure PstnNumberAllocation to SystemRoutingBlock relationship
            modelBuilder.Entity<PstnNumberAllocation>()
                .HasOne(pna => pna.InboundRoutingBlock)
                .WithMany()
                .HasForeignKey(pna => pna.InboundRoutingBlockId)
                .OnDelete(DeleteBehavior.Restrict);

            // The closed-hours announcement is optional, so ClosedHoursAnnouncementId can be null;
            // Restrict keeps a referenced announcement from being deleted.
            modelBuilder.Entity<SingleLine>()
                .HasOne(pna => pna.ClosedHoursAnnouncement)
                .WithMany()
                .HasForeignKey(pna => pna.ClosedHoursAnnouncementId)
                .IsRequired(false)
                .OnDelete(DeleteBehavior.Restrict);

            // No OnDelete is given, so EF Core's convention for a required link would cascade. The
            // Restrict loop later in this method makes it Restrict, so an announcement used by a
            // module cannot be deleted.
            modelBuilder.Entity<AnnouncementModule>()
                .HasOne(i => i.Announcement)
                .WithMany()
                .HasForeignKey(i => i.AnnouncementPlayoutId)
                .IsRequired();

            // Both IVR announcements are optional; their delete behaviour also ends up Restrict
            // after the loop near the end.
            modelBuilder.Entity<Ivr>()
                .HasOne(i => i.AnnouncementOnStart)
                .WithMany()
                .HasForeignKey(i => i.AnnouncementOnStartId)
                .IsRequired(false);

            modelBuilder.Entity<Ivr>()
                .HasOne(i => i.AnnouncementOnInputError)
                .WithMany()
                .HasForeignKey(i => i.AnnouncementOnInputErrorId)
                .IsRequired(false);

            // Subnets belong to a voice carrier through CarrierId. With no OnDelete here, the
            // later Restrict loop decides, so a carrier with subnets cannot be deleted.
            modelBuilder.Entity<VoiceCarrier>()
                .HasMany(c => c.Subnets)
                .WithOne(s => s.Carrier)
                .HasForeignKey(s => s.CarrierId);

            modelBuilder.Entity<Domain>()
                .HasOne(d => d.OwnerOrganisation)
                .WithMany() // Organisation does not have a navigation collection for its owned domains
                .HasForeignKey(d => d.OwnerOrganisationId)
                .OnDelete(DeleteBehavior.Restrict);

            modelBuilder.Entity<PhoneSystem>()
                .HasOne(ps => ps.Domain) // PhoneSystem has one Domain
                .WithMany(d => d.PhoneSystems) // A Domain can have many PhoneSystems
                .HasForeignKey(ps => ps.DomainId) // Use the DomainId property on PhoneSystem
                .OnDelete(DeleteBehavior.Restrict)
                .IsRequired(true); // PhoneSystem must be associated with a Domain

            // Configure DnsZoneTemplate and DnsRecordTemplate relationship
            modelBuilder.Entity<DnsRecordTemplate>()
                .HasOne(drt => drt.DnsZoneTemplate)
                .WithMany(dzt => dzt.RecordTemplates)
                .HasForeignKey(drt => drt.DnsZoneTemplateId)
                .OnDelete(DeleteBehavior.Cascade);

            // Configure unique default constraint for DnsZoneTemplate
            modelBuilder.Entity<DnsZoneTemplate>()
                .HasIndex(t => t.Region)
                .HasFilter("[IsDefault] = 1")
                .IsUnique()
                .HasDatabaseName("IX_DnsZoneTemplates_Region_UniqueDefault");

            // Configure Carrier string collection properties
            var stringListConverter = new ValueConverter<List<string>, string>(
                v => JsonSerializer.Serialize(v, (JsonSerializerOptions?)null),
                v => JsonSerializer.Deserialize<List<string>>(v, (JsonSerializerOptions?)null) ?? new List<string>());

            // The converter above stores the list as JSON text, so ["a","b"] is written as
            // ["a","b"]. Without a comparer EF Core would compare list references, and an in-place
            // Add would not be saved. This comparer checks elements in order, hashes in order and
            // snapshots a copy. After loading ["a","b"] and calling Add("c"), the snapshot still
            // holds two items, so the column is rewritten.
            var stringListComparer = new ValueComparer<List<string>>(
                (c1, c2) => c1 != null && c2 != null && c1.SequenceEqual(c2),
                c => c.Aggregate(0, (a, v) => HashCode.Combine(a, v != null ? v.GetHashCode() : 0)),
                c => c == null ? new List<string>() : c.ToList());

            modelBuilder.Entity<VoiceCarrier>(entity =>
            {
                // HasPrecision(18, 6) keeps six decimal places, matching other per-minute costs,
                // so a value such as 0.0125 is stored as given.
                entity.Property(c => c.EstimatedCostPerMinute).HasPrecision(18, 6);
                // QualityScore keeps two decimal places, with up to sixteen digits before the
                // point.
                entity.Property(c => c.QualityScore).HasPrecision(18, 2);

                // SipEndpoints is written as JSON text in nvarchar(max) through the converter and
                // comparer above. Reordering the endpoints counts as a change, because the
                // comparison is order-sensitive.
                entity.Property(c => c.SipEndpoints)
                    .HasConversion(stringListConverter)
                    .HasColumnType("nvarchar(max)")
                    .Metadata.SetValueComparer(stringListComparer);
            });

            // Configure VrfOrganisationAccess string collection property
            var vrfServiceTypeListConverter = new ValueConverter<List<VrfServiceTypeEnum>, string>(
                v => JsonSerializer.Serialize(v, (JsonSerializerOptions?)null),
                v => string.IsNullOrWhiteSpace(v) ? new List<VrfServiceTypeEnum>() : JsonSerializer.Deserialize<List<VrfServiceTypeEnum>>(v, (JsonSerializerOptions?)null) ?? new List<VrfServiceTypeEnum>());

            // The enum list above is serialised with default options, so members are written as
            // numbers: members with values 1 and 3 become the text [1,3]. Renumbering the enum
            // therefore changes what stored rows mean. On read, a blank column or JSON null gives
            // an empty list. This comparer copies the list so in-place edits are detected.
            var vrfServiceTypeListComparer = new ValueComparer<List<VrfServiceTypeEnum>>(
                (c1, c2) => c1 != null && c2 != null && c1.SequenceEqual(c2),
                c => c.Aggregate(0, (a, v) => HashCode.Combine(a, v.GetHashCode())),
                c => c == null ? new List<VrfServiceTypeEnum>() : c.ToList());

            modelBuilder.Entity<VrfOrganisationAccess>(entity =>
            {
                // Uses the same converter and comparer as Vrf.GloballyAvailableForServiceTypes
                // below, so both columns share one JSON format.
                entity.Property(a => a.ServiceTypes)
                    .HasConversion(vrfServiceTypeListConverter)
                    .HasColumnType("nvarchar(max)")
                    .Metadata.SetValueComparer(vrfServiceTypeListComparer);
            });

            // Configure Vrf state-specific ServiceType support as JSON text.
            modelBuilder.Entity<Vrf>(entity =>
            {
                entity.Property(v => v.GloballyAvailableForServiceTypes)
                    .HasConversion(vrfServiceTypeListConverter)
                    .HasColumnType("nvarchar(max)")
                    .Metadata.SetValueComparer(vrfServiceTypeListComparer);
            });

            // Default System.Text.Json options write each allocation's public properties as JSON
            // fields. After renaming one of those properties, older rows still carry the old field
            // name, which is ignored on read and leaves the renamed property unset.
            var accessRestrictionListConverter = new ValueConverter<List<NetworkProfileAllocation>, string>(
                v => JsonSerializer.Serialize(v, (JsonSerializerOptions?)null),
                v => string.IsNullOrWhiteSpace(v) ? new List<NetworkProfileAllocation>() : JsonSerializer.Deserialize<List<NetworkProfileAllocation>>(v, (JsonSerializerOptions?)null) ?? new List<NetworkProfileAllocation>());

            // Because the elements are objects, this comparer works on whole JSON text. Two lists
            // are equal when they serialise identically, the hash is that text's hash, and the
            // snapshot is a deep copy made by serialising and deserialising. Changing one property
            // of one allocation in place is therefore detected, which a shallow list copy would
            // miss.
            var accessRestrictionListComparer = new ValueComparer<List<NetworkProfileAllocation>>(
                (c1, c2) => System.Text.Json.JsonSerializer.Serialize(c1, (JsonSerializerOptions?)null) == System.Text.Json.JsonSerializer.Serialize(c2, (JsonSerializerOptions?)null),
                c => System.Text.Json.JsonSerializer.Serialize(c, (JsonSerializerOptions?)null).GetHashCode(),
                c => c == null ? new List<NetworkProfileAllocation>() : JsonSerializer.Deserialize<List<NetworkProfileAllocation>>(JsonSerializer.Serialize(c, (JsonSerializerOptions?)null), (JsonSerializerOptions?)null));

            modelBuilder.Entity<ServiceNetworkProfile>(entity =>
            {
                entity.Property(p => p.Allocations)
                    .HasConversion(accessRestrictionListConverter)
                    .HasColumnType("nvarchar(max)")
                    .Metadata.SetValueComparer(accessRestrictionListComparer);
            });

            // Configure IpAllocation PermittedChildAllocations as JSON text
            var ipAllocationTypeListConverter = new ValueConverter<List<IpAllocationType>, string>(
                v => JsonSerializer.Serialize(v, (JsonSerializerOptions?)null),
                v => string.IsNullOrWhiteSpace(v) ? new List<IpAllocationType>() : JsonSerializer.Deserialize<List<IpAllocationType>>(v, (JsonSerializerOptions?)null) ?? new List<IpAllocationType>());

            // Same pattern as the VRF enum list: IpAllocationType members are stored as numbers in
            // JSON text, and blank text reads as an empty list. An in-place edit of
            // PermittedChildAllocations is detected through the copied snapshot.
            var ipAllocationTypeListComparer = new ValueComparer<List<IpAllocationType>>(
                (c1, c2) => c1 != null && c2 != null && c1.SequenceEqual(c2),
                c => c.Aggregate(0, (a, v) => HashCode.Combine(a, v.GetHashCode())),
                c => c == null ? new List<IpAllocationType>() : c.ToList());

            modelBuilder.Entity<IpAllocation>(entity =>
            {
                entity.Property(ip => ip.PermittedChildAllocations)
                    .HasConversion(ipAllocationTypeListConverter)
                    .HasColumnType("nvarchar(max)")
                    .Metadata.SetValueComparer(ipAllocationTypeListComparer);
            });

            // Configure CarrierSubnet properties
            modelBuilder.Entity<CarrierSubnet>()
                .Property(s => s.CIDR)
                .IsRequired();

            // MobileDevice -> MobileDeviceLine (one-to-many, Cascade delete)
            modelBuilder.Entity<MobileDeviceLine>()
                .HasOne(mdl => mdl.MobileDevice)
                .WithMany(md => md.DeviceLines)
                .HasForeignKey(mdl => mdl.MobileDeviceId)
                .OnDelete(DeleteBehavior.Cascade);

            // MobileAppLine -> MobileDeviceLine (one-to-many, Restrict delete)
            modelBuilder.Entity<MobileDeviceLine>()
                .HasOne(mdl => mdl.MobileAppLine)
                .WithMany(mal => mal.DeviceLines)
                .HasForeignKey(mdl => mdl.MobileAppLineId)
                .OnDelete(DeleteBehavior.Restrict);

            // PhoneSystem -> AudioLibraryItem (one-to-many, Cascade delete)
            modelBuilder.Entity<AudioLibraryItem>()
                .HasOne(ali => ali.PhoneSystem)
                .WithMany(ps => ps.AudioLibrary)
                .HasForeignKey(ali => ali.PhoneSystemId)
                .OnDelete(DeleteBehavior.Cascade);

            // PhoneSystem / SingleLine -> AudioPlayoutItem (one-to-many, optional, Cascade delete)
            modelBuilder.Entity<AudioPlayoutItem>()
                .HasOne(api => api.PhoneSystem)
                .WithMany(ps => ps.AudioPlayoutItems)
                .HasForeignKey(api => api.PhoneSystemId)
                .OnDelete(DeleteBehavior.Cascade)
                .IsRequired(false);

            // An audio playout item belongs to a phone system or to a single line. Both links are
            // optional, and the check constraint below requires exactly one: a row with
            // PhoneSystemId 5 and SingleLineId null passes. A row with both set or both null is
            // rejected. Both Cascade settings become Restrict in the loop later in this method.
            modelBuilder.Entity<AudioPlayoutItem>()
                .HasOne(api => api.SingleLine)
                .WithMany(sl => sl.AudioLibrary)
                .HasForeignKey(api => api.SingleLineId)
                .OnDelete(DeleteBehavior.Cascade)
                .IsRequired(false);

            modelBuilder.Entity<AudioPlayoutItem>().ToTable(tb => tb.HasCheckConstraint("CK_AudioPlayoutItem_Owner",
                "(([PhoneSystemId] IS NOT NULL AND [SingleLineId] IS NULL) OR ([PhoneSystemId] IS NULL AND [SingleLineId] IS NOT NULL))"));

            // PasskeyCredential -> ApplicationUser (one-to-many, Cascade delete)
            modelBuilder.Entity<PasskeyCredential>()
                .HasOne(p => p.User)
                .WithMany(u => u.PasskeyCredentials)
                .HasForeignKey(p => p.UserId)
                .OnDelete(DeleteBehavior.Cascade);

            // CallingPoint -> ApplicationUser (one-to-many, SetNull delete - if user is deleted, the association is cleared)
            modelBuilder.Entity<CallingPoint>()
                .HasOne(cp => cp.AssociatedUser)
                .WithMany(u => u.AssociatedCallingPoints)
                .HasForeignKey(cp => cp.AssociatedUserId)
                .OnDelete(DeleteBehavior.SetNull);

            // ApplicationUser -> AccessProfile (many-to-one)
            modelBuilder.Entity<ApplicationUser>()
                .HasOne(u => u.AccessProfile)
                .WithMany(ap => ap.Users)
                .HasForeignKey(u => u.AccessProfileId)
                .OnDelete(DeleteBehavior.Restrict);

            // ApiToken -> ApplicationUser (many-to-one, optional)
            modelBuilder.Entity<ApiToken>()
                .HasOne(at => at.User)
                .WithMany()
                .HasForeignKey(at => at.UserId)
                .OnDelete(DeleteBehavior.Cascade);

            // ApiToken -> Organisation (many-to-one)
            modelBuilder.Entity<ApiToken>()
                .HasOne(at => at.Organisation)
                .WithMany()
                .HasForeignKey(at => at.OrganisationId)
                .OnDelete(DeleteBehavior.Restrict);

            // ApiToken -> AccessProfile (many-to-one)
            modelBuilder.Entity<ApiToken>()
                .HasOne(at => at.AccessProfile)
                .WithMany()
                .HasForeignKey(at => at.AccessProfileId)
                .OnDelete(DeleteBehavior.Restrict);

            // ApiToken -> RevokedByUser (many-to-one, optional)
            modelBuilder.Entity<ApiToken>()
                .HasOne(at => at.RevokedByUser)
                .WithMany()
                .HasForeignKey(at => at.RevokedByUserId)
                .OnDelete(DeleteBehavior.Restrict);

            // DeviceLogDescription unique ReferenceCode index
            modelBuilder.Entity<DeviceLogDescription>()
                .HasIndex(d => d.ReferenceCode)
                .IsUnique();

            // RefreshToken -> ApplicationUser relationship
            modelBuilder.Entity<RefreshToken>()
                .HasOne(rt => rt.User)
                .WithMany()
                .HasForeignKey(rt => rt.UserId)
                .OnDelete(DeleteBehavior.Cascade);

            // ApplicationUser -> UserDashboardPreference (one-to-many, Cascade delete - if user is deleted, preferences are removed)
            modelBuilder.Entity<UserDashboardPreference>()
                .HasOne<ApplicationUser>()
                .WithMany()
                .HasForeignKey(udp => udp.UserId)
                .OnDelete(DeleteBehavior.Cascade);

            // HasOne<ApplicationUser>() with no navigation links subscriptions to a user by UserId
            // alone. The unique index further down allows one subscription per user per
            // notification type.
            modelBuilder.Entity<NotificationSubscription>()
                .HasOne<ApplicationUser>()
                .WithMany()
                .HasForeignKey(ns => ns.UserId)
                .OnDelete(DeleteBehavior.Cascade);

            // ApplicationUser -> MobileDevice (one-to-many, Cascade delete)
            modelBuilder.Entity<MobileDevice>()
                .HasOne(md => md.User)
                .WithMany(u => u.MobileDevices)
                .HasForeignKey(md => md.UserId)
                .OnDelete(DeleteBehavior.Cascade);


            // An access restriction links to its organisation, the role it restricts and a target
            // organisation. The organisation Cascade here is replaced by Restrict in the loop
            // further down, like the others above it.
            modelBuilder.Entity<OrganisationAccessRestriction>(entity =>
            {
                entity.HasOne(r => r.Organisation)
                    .WithMany()
                    .HasForeignKey(r => r.OrganisationId)
                    .OnDelete(DeleteBehavior.Cascade);

                entity.HasOne(r => r.RestrictedRole)
                    .WithMany()
                    .HasForeignKey(r => r.RestrictedRoleId)
                    .OnDelete(DeleteBehavior.Restrict);

                entity.HasOne(r => r.TargetOrganisation)
                    .WithMany()
                    .HasForeignKey(r => r.TargetOrganisationId)
                    .OnDelete(DeleteBehavior.Restrict);

                entity.Property(r => r.Reason)
                    .HasMaxLength(500);

                // Index names are set explicitly, so renaming the entity or its properties does
                // not rename these indexes in migrations.
                entity.HasIndex(r => new { r.OrganisationId, r.RestrictionType })
                    .HasDatabaseName("IX_AccessRestrictions_OrgId_Type");

                entity.HasIndex(r => r.RestrictedRoleId)
                    .HasDatabaseName("IX_AccessRestrictions_RoleId");

                entity.HasIndex(r => r.TargetOrganisationId)
                    .HasDatabaseName("IX_AccessRestrictions_TargetOrgId");
            });
            modelBuilder.Entity<OrganisationAccessRestrictionCleanupLog>(entity =>
            {
                // Cascade from parent restriction: log is an audit trail of the restriction's life; they belong
                // together and must go together when the restriction is deleted
                entity.HasOne(log => log.Restriction)
                    .WithMany()
                    .HasForeignKey(log => log.RestrictionId)
                    .OnDelete(DeleteBehavior.Cascade);

                // No cascade on orgs: deleting an org must also delete its restrictions, which it can only do once
                // the cleanup logs on those restrictions are gone - avoid SQL Server cascade chain/multiple cascade path limitations
                entity.HasOne(log => log.AffectedOrganisation)
                    .WithMany()
                    .HasForeignKey(log => log.AffectedOrganisationId)
                    .OnDelete(DeleteBehavior.Restrict);

                // The access profile and removed role are Restrict, so neither can be deleted
                // while a cleanup log names it; those logs have to go first.
                entity.HasOne(log => log.AccessProfile)
                    .WithMany()
                    .HasForeignKey(log => log.AccessProfileId)
                    .OnDelete(DeleteBehavior.Restrict);

                entity.HasOne(log => log.RemovedRole)
                    .WithMany()
                    .HasForeignKey(log => log.RemovedRoleId)
                    .OnDelete(DeleteBehavior.Restrict);

                entity.Property(log => log.ActionDescription)
                    .HasMaxLength(1000);

                entity.HasIndex(log => log.RestrictionId)
                    .HasDatabaseName("IX_CleanupLogs_RestrictionId");
            });

            // SetNull would clear UserId when a user is deleted, but the loop further down changes
            // it to Restrict. A user with monitoring audit rows therefore cannot be deleted while
            // they remain.
            modelBuilder.Entity<CallMonitoringAudit>()
                .HasOne<ApplicationUser>()
                .WithMany()
                .HasForeignKey(cma => cma.UserId)
                .OnDelete(DeleteBehavior.SetNull);

            // Calling point subtypes are told apart by the string in a column named Discriminator.
            // Stored rows carry the literal strings given here, so changing one leaves existing
            // rows with the old value.
            modelBuilder.Entity<CallingPoint>()
                .HasDiscriminator<string>("Discriminator")
                .HasValue<CallingPoint>("CallingPoint")
                .HasValue<Extension>("Extension")
                .HasValue<ExternalNumber>("ExternalNumber")
                .HasValue<SingleLine>("SingleLine")
                .HasValue<ExtensionVoicemail>("ExtensionVoicemail")
                .HasValue<SharedVoicemail>("SharedVoicemail");

            // CarrierType holds Voice, Connectivity or Mobile, one string per subtype; these
            // literals are what stored rows carry.
            modelBuilder.Entity<Carrier>()
                .HasDiscriminator<string>("CarrierType")
                .HasValue<VoiceCarrier>("Voice")
                .HasValue<ConnectivityCarrier>("Connectivity")
                .HasValue<MobileCarrier>("Mobile");

            // Credential subtypes are told apart by CredentialType. CustomerSipTrunk further down
            // links to the X509Certificate subtype directly.
            modelBuilder.Entity<ApiCredential>()
                .HasDiscriminator<string>("CredentialType")
                .HasValue<UserPasswordCredential>("UserPassword")
                .HasValue<ApiKeyCredential>("ApiKey")
                .HasValue<X509CertificateCredential>("X509Certificate")
                .HasValue<OAuth2Credential>("OAuth2");

            // Network devices are told apart by DeviceType: Router, Switch or LNS.
            modelBuilder.Entity<NetworkDevice>()
                .HasDiscriminator<string>("DeviceType")
                .HasValue<RouterNetworkDevice>("Router")
                .HasValue<SwitchNetworkDevice>("Switch")
                .HasValue<LNSNetworkDevice>("LNS");

            // A credential belongs to an organisation and a carrier, both Restrict. The pair index
            // below serves finding an organisation's credentials for one carrier and allows
            // several per pair.
            modelBuilder.Entity<ApiCredential>()
                .HasOne(ac => ac.Organisation)
                .WithMany()
                .HasForeignKey(ac => ac.OrganisationId)
                .OnDelete(DeleteBehavior.Restrict);

            modelBuilder.Entity<ApiCredential>()
                .HasOne(ac => ac.Carrier)
                .WithMany(c => c.ApiCredentials)
                .HasForeignKey(ac => ac.CarrierId)
                .OnDelete(DeleteBehavior.Restrict);

            modelBuilder.Entity<ApiCredential>()
                .HasIndex(ac => new { ac.OrganisationId, ac.CarrierId })
                .HasDatabaseName("IX_ApiCredentials_OrganisationId_CarrierId");

            // Number porting orders
            modelBuilder.Entity<PortOrder>(entity =>
            {
                // Port orders are looked up by the carrier's order id, by main billing number, and
                // by organisation with status. The organisation link is optional, so
                // OrganisationId may be null.
                entity.HasIndex(p => p.CarrierOrderId)
                    .HasDatabaseName("IX_PortOrders_CarrierOrderId");

                entity.HasIndex(p => p.MainBillingNo)
                    .HasDatabaseName("IX_PortOrders_MainBillingNo");

                entity.HasIndex(p => new { p.OrganisationId, p.Status })
                    .HasDatabaseName("IX_PortOrders_OrganisationId_Status");

                entity.HasOne(p => p.Carrier)
                    .WithMany()
                    .HasForeignKey(p => p.CarrierId)
                    .OnDelete(DeleteBehavior.Restrict);

                entity.HasOne(p => p.Organisation)
                    .WithMany()
                    .HasForeignKey(p => p.OrganisationId)
                    .IsRequired(false)
                    .OnDelete(DeleteBehavior.Restrict);
            });

            // Configure relationships for SystemHost migration
            modelBuilder.Entity<Datacentre>()
                .HasMany(d => d.Servers)
                .WithOne(s => s.Datacentre)
                .HasForeignKey(s => s.DatacentreId)
                .OnDelete(DeleteBehavior.Restrict);

            // Server role subtypes are stored by the string in Discriminator: VoiceSip,
            // VoiceMedia, FunctionsApp, AcsServer, RadiusServer, DhcpServer or MqttBroker.
            modelBuilder.Entity<ServerRole>()
                .HasDiscriminator<string>("Discriminator")
                .HasValue<VoiceSipRole>("VoiceSip")
                .HasValue<VoiceMediaRole>("VoiceMedia")
                .HasValue<FunctionsAppServerRole>("FunctionsApp")
                .HasValue<AcsServerRole>("AcsServer")
                .HasValue<RadiusServerRole>("RadiusServer")
                .HasValue<DhcpServerRole>("DhcpServer")
                .HasValue<MqttBrokerRole>("MqttBroker");

            // A server holds many roles. Restrict means a server cannot be deleted while roles
            // remain, and the datacentre link above likewise blocks deleting a datacentre that
            // still has servers.
            modelBuilder.Entity<ServerRole>()
                .HasOne(sr => sr.Server)
                .WithMany(s => s.Roles)
                .HasForeignKey(sr => sr.ServerId)
                .OnDelete(DeleteBehavior.Restrict);


            modelBuilder.Entity<FunctionsAppServerRole>(entity =>
            {
                entity.Property(e => e.OrchestratorApiUrl)
                    .HasMaxLength(500);

                // On insert EF Core always sends UseHttps, so false is stored. For IsActive below,
                // EF Core treats false as unset and omits the value, so the column default of true applies.
                entity.Property(e => e.UseHttps)
                    .HasDefaultValue(true)
                    .ValueGeneratedNever();

                // As with IsActive, 0 is the CLR default for ApiPort. An insert with ApiPort = 0
                // omits the column and the row gets 5000, so a port of 0 cannot be stored through
                // an insert.
                entity.Property(e => e.ApiPort)
                    .HasDefaultValue(5000);
            });
            // Name is indexed but not unique, so two function apps may share a name.
            modelBuilder.Entity<FunctionApp>(entity =>
            {
                entity.HasKey(e => e.Id);

                entity.HasIndex(e => e.Name)
                    .HasDatabaseName("IX_FunctionApps_Name");

                entity.Property(e => e.IsActive)
                    .HasDefaultValue(true);
            });
            // Links function apps to the servers they run on, and the unique pair index allows a
            // server once per app. Both links are Cascade here, but this block sits above the
            // Restrict loop, so they end up Restrict. An app or server with link rows cannot be
            // deleted until those rows are removed.
            modelBuilder.Entity<FunctionAppServer>(entity =>
            {
                entity.HasKey(e => e.Id);

                entity.HasIndex(e => e.FunctionAppId)
                    .HasDatabaseName("IX_FunctionAppServers_FunctionAppId");

                entity.HasIndex(e => e.ServerId)
                    .HasDatabaseName("IX_FunctionAppServers_ServerId");

                entity.HasIndex(e => new { e.FunctionAppId, e.ServerId })
                    .IsUnique()
                    .HasDatabaseName("IX_FunctionAppServers_FunctionAppId_ServerId");

                entity.HasOne(e => e.FunctionApp)
                    .WithMany(fa => fa.FunctionAppServers)
                    .HasForeignKey(e => e.FunctionAppId)
                    .OnDelete(DeleteBehavior.Cascade);

                entity.HasOne(e => e.Server)
                    .WithMany()
                    .HasForeignKey(e => e.ServerId)
                    .OnDelete(DeleteBehavior.Cascade);
            });



            // Routing block subtypes are stored by BlockType string: EntryPoint, IVR, TimeOfDay,
            // Queue, RingGroup, Announcement, CallingPoint, Hangup or ScriptApp.
            modelBuilder.Entity<SystemRoutingBlock>()
                .HasDiscriminator<string>("BlockType")
                .HasValue<EntryPointBlock>("EntryPoint")
                .HasValue<IvrBlock>("IVR")
                .HasValue<TimeOfDayBlock>("TimeOfDay")
                .HasValue<QueueBlock>("Queue")
                .HasValue<RingGroupBlock>("RingGroup")
                .HasValue<AnnouncementBlock>("Announcement")
                .HasValue<CallingPointBlock>("CallingPoint")
                .HasValue<HangupBlock>("Hangup")
                .HasValue<ScriptAppBlock>("ScriptApp");

            // Directory Entities Configuration

            // Configure Directory (TPH)
            modelBuilder.Entity<DataModels.EntityModels.Platform.Directories.Directory>()
                .HasDiscriminator<string>("Type")
                .HasValue<InternalDirectory>("Internal")
                .HasValue<ExternalDirectory>("External");



            // Configure CarrierApiIntegration relationships
            modelBuilder.Entity<CarrierApiIntegration>()
                .HasOne(i => i.Carrier)
                .WithMany(c => c.ApiIntegrations)
                .HasForeignKey(i => i.CarrierId)
                .OnDelete(DeleteBehavior.Restrict);

            // Integrations link to their carrier, organisation and credential, all Restrict, so a
            // credential in use by an integration cannot be deleted.
            modelBuilder.Entity<CarrierApiIntegration>()
                .HasOne(i => i.Organisation)
                .WithMany()
                .HasForeignKey(i => i.OrganisationId)
                .OnDelete(DeleteBehavior.Restrict);

            modelBuilder.Entity<CarrierApiIntegration>()
                .HasOne(i => i.Credential)
                .WithMany()
                .HasForeignKey(i => i.CredentialId)
                .OnDelete(DeleteBehavior.Restrict);

            // Index on carrier/type/organisation combination
            modelBuilder.Entity<CarrierApiIntegration>()
                .HasIndex(i => new { i.CarrierId, i.ApiType, i.OrganisationId })
                .HasDatabaseName("IX_CarrierApiIntegrations_CarrierId_ApiType_OrganisationId");

            // Performance indexes for common query patterns
            modelBuilder.Entity<CarrierApiIntegration>()
                .HasIndex(i => i.OrganisationId)
                .HasDatabaseName("IX_CarrierApiIntegrations_OrganisationId");

            // The combined index above leads with CarrierId. These single-column indexes serve
            // lookups that start from OrganisationId or CredentialId instead.
            modelBuilder.Entity<CarrierApiIntegration>()
                .HasIndex(i => i.CredentialId)
                .HasDatabaseName("IX_CarrierApiIntegrations_CredentialId");


            // A connection joins a source block to a target block. Both foreign keys point at the
            // same table, so cascading both would give SQL Server two delete paths. With Restrict,
            // a block's incoming and outgoing connections must be deleted before the block.
            modelBuilder.Entity<RoutingConnection>()
                .HasOne(rc => rc.SourceBlock)
                .WithMany(srb => srb.OutgoingConnections)
                .HasForeignKey(rc => rc.SourceBlockId)
                .OnDelete(DeleteBehavior.Restrict);

            modelBuilder.Entity<RoutingConnection>()
                .HasOne(rc => rc.TargetBlock)
                .WithMany(srb => srb.IncomingConnections)
                .HasForeignKey(rc => rc.TargetBlockId)
                .OnDelete(DeleteBehavior.Restrict);

            // Restrict to avoid cascade cycles

            modelBuilder.Entity<SystemRoutingBlock>()
                .HasOne(srb => srb.PhoneSystem)
                .WithMany().HasForeignKey(srb => srb.PhoneSystemId)
                .OnDelete(DeleteBehavior.Cascade);

            // SetNull here, like the PhoneSystem Cascade above, is turned into Restrict by the
            // loop further down. A system module or phone system with routing blocks cannot be
            // deleted until the blocks are removed.
            modelBuilder.Entity<SystemRoutingBlock>()
                .HasOne(srb => srb.SystemModule)
                .WithMany(sm => sm.SystemRoutingBlocks)
                .HasForeignKey(srb => srb.SystemModuleId)
                .OnDelete(DeleteBehavior.SetNull);

            // Restrict keeps a calling point from being deleted while a block names it. The
            // DaysOfWeek conversion that follows stores days as numbers in JSON text, so Monday
            // and Friday become [1,5]. Its order-sensitive comparer treats [5,1] as a change.
            modelBuilder.Entity<CallingPointBlock>()
                .HasOne(cpb => cpb.CallingPoint)
                .WithMany()
                .HasForeignKey(cpb => cpb.CallingPointId)
                .OnDelete(DeleteBehavior.Restrict);

            // Configure TimeOfDayEntry DaysOfWeek property
            modelBuilder.Entity<TimeOfDayEntry>()
                .Property(t => t.DaysOfWeek)
                .HasConversion(
                    new ValueConverter<List<DayOfWeek>, string>(
                        v => JsonSerializer.Serialize(v, (JsonSerializerOptions?)null),
                        v => JsonSerializer.Deserialize<List<DayOfWeek>>(v, (JsonSerializerOptions?)null) ?? new List<DayOfWeek>()
                    ),
                    new ValueComparer<List<DayOfWeek>>(
                        (c1, c2) => c1 != null && c2 != null && c1.SequenceEqual(c2),
                        c => c.Aggregate(0, (a, v) => HashCode.Combine(a, v.GetHashCode())),
                        c => c == null ? new List<DayOfWeek>() : c.ToList()
                    )
                )
                .HasColumnType("nvarchar(max)");

            // Every Cascade in this directory configuration sits before the loop below and becomes
            // Restrict, so a directory must be emptied before it can be deleted. The unique
            // indexes at the end allow one live directory per name per phone system; a
            // soft-deleted one does not block reusing the name. A calling point may join a
            // directory once, and an extension may hold one permission row per directory.
            var directory = modelBuilder.Entity<DataModels.EntityModels.Platform.Directories.Directory>();

            directory.HasOne(d => d.PhoneSystem)
                  .WithMany()
                  .HasForeignKey(d => d.PhoneSystemId)
                  .OnDelete(DeleteBehavior.Cascade);

            var staticContact = modelBuilder.Entity<DataModels.EntityModels.Platform.Directories.StaticContact>();

            staticContact.HasOne(sc => sc.Directory)
                  .WithMany(d => d.StaticContacts)
                  .HasForeignKey(sc => sc.DirectoryId)
                  .OnDelete(DeleteBehavior.Cascade);


            var directoryMembership = modelBuilder.Entity<DataModels.EntityModels.Platform.Directories.DirectoryMembership>();

            directoryMembership.HasOne(dm => dm.Directory)
                  .WithMany(d => d.DirectoryMemberships)
                  .HasForeignKey(dm => dm.DirectoryId)
                  .OnDelete(DeleteBehavior.Cascade);

            directoryMembership.HasOne(dm => dm.CallingPoint)
                  .WithMany()
                  .HasForeignKey(dm => dm.CallingPointId)
                  .OnDelete(DeleteBehavior.Cascade);

            var directoryAccessPermission = modelBuilder.Entity<DataModels.EntityModels.Platform.Directories.DirectoryAccessPermission>();

            directoryAccessPermission.HasOne(dap => dap.Directory)
                  .WithMany(d => d.DirectoryAccessPermissions)
                  .HasForeignKey(dap => dap.DirectoryId)
                  .OnDelete(DeleteBehavior.Cascade);

            directoryAccessPermission.HasOne(dap => dap.Extension)
                  .WithMany()
                  .HasForeignKey(dap => dap.ExtensionId)
                  .OnDelete(DeleteBehavior.Cascade);

            // Configure Unique Directory Names within a PhoneSystem
            modelBuilder.Entity<DataModels.EntityModels.Platform.Directories.Directory>()
                .HasIndex(d => new { d.PhoneSystemId, d.Name })
                .IsUnique()
                .HasFilter("[IsDeleted] = 0"); // Unique per PhoneSystem, only for non-deleted

            // Configure Unique Directory Membership (CallingPoint can only be in a Directory once)
            modelBuilder.Entity<DataModels.EntityModels.Platform.Directories.DirectoryMembership>()
                .HasIndex(dm => new { dm.DirectoryId, dm.CallingPointId })
                .IsUnique();

            // Configure Unique Permission for an Extension in a Directory
            modelBuilder.Entity<DataModels.EntityModels.Platform.Directories.DirectoryAccessPermission>()
                .HasIndex(dap => new { dap.DirectoryId, dap.ExtensionId })
                .IsUnique();


            // Sets every foreign key in the model at this point to Restrict, including the
            // Identity and OpenIddict ones. This overrides each Cascade, SetNull and NoAction
            // configured above, so deleting a principal fails while dependents remain, whatever an
            // earlier OnDelete says. Relationships configured after this loop, or configured again
            // below it, keep the behaviour named there, because the later setting wins.
            foreach (var entityType in modelBuilder.Model.GetEntityTypes())
            {
                foreach (var foreignKey in entityType.GetForeignKeys())
                {
                    foreignKey.DeleteBehavior = DeleteBehavior.Restrict;
                }
            }

            modelBuilder.Ignore<CallTranscript>();
            modelBuilder.Ignore<CallFollowUpAction>();
            modelBuilder.Ignore<Recording>();
            modelBuilder.Ignore<RecordingAccessLog>();


            // Credit limit and current balance keep two decimal places, with up to sixteen digits
            // before the point.
            modelBuilder.Entity<Organisation>()
                .Property(o => o.CreditLimit)
                .HasPrecision(18, 2);
            
            modelBuilder.Entity<Organisation>()
                .Property(o => o.CurrentBalance)
                .HasPrecision(18, 2);

            // Precision 5, scale 2 allows values up to 999.99, so a markup of 12.5 percent is
            // stored as 12.50.
            modelBuilder.Entity<CallRateCard>()
                .Property(c => c.DefaultMarkupPercent)
                .HasPrecision(5, 2);

            // Same 5,2 range for the alert threshold: up to 999.99 with two decimals.
            modelBuilder.Entity<SpendLimit>()
                .Property(s => s.AlertThresholdPercentage)
                .HasPrecision(5, 2);

            // Setup and monthly costs keep two decimals, while the per-minute cost below keeps
            // six. So 0.004125 is stored without loss, but 0.0041255 cannot be held exactly.
            modelBuilder.Entity<PstnNumber>()
                .Property(p => p.SetupCost)
                .HasPrecision(18, 2);
            
            modelBuilder.Entity<PstnNumber>()
                .Property(p => p.MonthlyCost)
                .HasPrecision(18, 2);
            
            modelBuilder.Entity<PstnNumber>()
                .Property(p => p.PerMinuteCost)
                .HasPrecision(18, 6);

            // Explicit table names; the Service table name is singular, unlike most others, and
            // migrations target exactly these names.
            modelBuilder.Entity<Service>()
                .ToTable("Service");

            modelBuilder.Entity<BroadbandLine>()
                .ToTable("BroadbandLines");

            modelBuilder.Entity<EthernetLine>()
                .ToTable("EthernetLines");


            // Calling Points
            modelBuilder.Entity<CallingPoint>().ToTable("CallingPoints");
            // Each calling point subtype is given its own table name, separate from CallingPoints.
            modelBuilder.Entity<Extension>().ToTable("Extension");
            modelBuilder.Entity<SingleLine>().ToTable("SingleLine");
            modelBuilder.Entity<ExternalNumber>().ToTable("ExternalNumber");
            modelBuilder.Entity<Voicemail>().ToTable("Voicemail");
            modelBuilder.Entity<ExtensionVoicemail>().ToTable("ExtensionVoicemails");
            modelBuilder.Entity<SharedVoicemail>().ToTable("SharedVoicemails");

            // Set-up fee and recurring charge keep two decimal places.
            modelBuilder.Entity<Service>()
                .Property(s => s.SetupFee)
                .HasPrecision(18, 2);
            
            modelBuilder.Entity<Service>()
                .Property(s => s.RecurringCharge)
                .HasPrecision(18, 2);

            modelBuilder.Entity<NetworkApplianceLicence>()
                .ToTable("NetworkApplianceLicences");

            modelBuilder.Entity<NetworkApplianceInstance>(entity =>
            {
                // Licence -> Instances (Restrict: delete an instance explicitly, which also clears its collected IPs/fingerprints)
                entity.HasOne(i => i.NetworkApplianceLicence)
                    .WithMany(l => l.Instances)
                    .HasForeignKey(i => i.NetworkApplianceLicenceId)
                    .OnDelete(DeleteBehavior.Restrict);

                // These indexes serve finding a licence's instances by status, and resolving an
                // instance from its current fingerprint or client certificate thumbprint. The
                // fingerprint and thumbprint indexes are not unique.
                entity.HasIndex(i => new { i.NetworkApplianceLicenceId, i.Status })
                    .HasDatabaseName("IX_NetworkApplianceInstances_Licence_Status");

                entity.HasIndex(i => i.FingerprintCurrent)
                    .HasDatabaseName("IX_NetworkApplianceInstances_FingerprintCurrent");

                entity.HasIndex(i => i.ClientCertThumbprint)
                    .HasDatabaseName("IX_NetworkApplianceInstances_ClientCertThumbprint");
            });
            modelBuilder.Entity<NetworkApplianceFingerprintChange>(entity =>
            {
                // Instance -> FingerprintChanges (Cascade: keep these with their instance)
                entity.HasOne(f => f.NetworkApplianceInstance)
                    .WithMany(i => i.FingerprintChanges)
                    .HasForeignKey(f => f.NetworkApplianceInstanceId)
                    .OnDelete(DeleteBehavior.Cascade);

                // Leads with the instance id, then ChangedAtUtc, so one instance's fingerprint
                // history reads in time order.
                entity.HasIndex(f => new { f.NetworkApplianceInstanceId, f.ChangedAtUtc })
                    .HasDatabaseName("IX_NetworkApplianceFingerprintChanges_Instance_ChangedAt");
            });
            modelBuilder.Entity<NetworkApplianceActivationToken>(entity =>
            {
                // Licence -> ActivationTokens (Cascade: keep these with their licence)
                entity.HasOne(t => t.NetworkApplianceLicence)
                    .WithMany(l => l.ActivationTokens)
                    .HasForeignKey(t => t.NetworkApplianceLicenceId)
                    .OnDelete(DeleteBehavior.Cascade);

                // Instance -> Token consumed by (TrackInstance quirk, avoid influencing cascade behaviour)
                entity.HasOne(t => t.ConsumedByInstance)
                    .WithMany()
                    .HasForeignKey(t => t.ConsumedByInstanceId)
                    .OnDelete(DeleteBehavior.Restrict);

                // Activation tokens are found by hash, and the unique index means one hash maps to
                // one token row.
                entity.HasIndex(t => t.TokenHash)
                    .IsUnique()
                    .HasDatabaseName("IX_NetworkApplianceActivationTokens_TokenHash");
            });
            modelBuilder.Entity<NetworkApplianceLeaseIssuance>(entity =>
            {
                // Licence -> Issuances (TrackInstance quirk, avoid influencing cascade behaviour)
                entity.HasOne(r => r.NetworkApplianceLicence)
                    .WithMany()
                    .HasForeignKey(r => r.NetworkApplianceLicenceId)
                    .OnDelete(DeleteBehavior.Restrict);

                // Instance -> Issuances
                entity.HasOne(r => r.NetworkApplianceInstance)
                    .WithMany(i => i.LeaseIssuances)
                    .HasForeignKey(r => r.NetworkApplianceInstanceId)
                    .OnDelete(DeleteBehavior.Restrict);

                // Instance-first and licence-first indexes, each ordered by IssuedAtUtc, serve
                // issuance histories. The counter index below is unique only where
                // NetworkApplianceInstanceId is set. Instance 8 cannot be issued counter 12 twice,
                // while rows with no instance may repeat counters.
                entity.HasIndex(r => new { r.NetworkApplianceInstanceId, r.IssuedAtUtc })
                    .HasDatabaseName("IX_NetworkApplianceLeaseIssuances_Instance_IssuedAt");

                // Distinct counters enforced per LIVE instance; ActivationLease rows share the same filtered index but should never seed counters.
                entity.HasIndex(r => new { r.NetworkApplianceInstanceId, r.Counter })
                    .IsUnique()
                    .HasDatabaseName("IX_NetworkApplianceLeaseIssuances_Instance_Counter")
                    .HasFilter("[NetworkApplianceInstanceId] IS NOT NULL");

                entity.HasIndex(r => new { r.NetworkApplianceLicenceId, r.IssuedAtUtc })
                    .HasDatabaseName("IX_NetworkApplianceLeaseIssuances_Licence_IssuedAt");
            });
            // Registers the telemetry sample type with conventions only.
            modelBuilder.Entity<NetworkApplianceTelemetrySample>();

            // ServiceProductTypes entity configuration
            modelBuilder.Entity<ServiceProductType>()
                .ToTable("ServiceProductTypes");
            
            // Each product subtype is mapped to its own table name next to ServiceProductTypes.
            modelBuilder.Entity<VoiceServiceProductType>()
                .ToTable("VoiceServiceProductTypes");

            modelBuilder.Entity<ConnectivityServiceProductType>()
                .ToTable("ConnectivityServiceProductTypes");

            modelBuilder.Entity<HostingServiceProductType>()
                .ToTable("HostingServiceProductTypes");

            modelBuilder.Entity<NetworkApplianceServiceProductType>()
                .ToTable("NetworkApplianceServiceProductTypes");

            // ServiceProductTypes indexes
            modelBuilder.Entity<ServiceProductType>()
                .HasIndex(spt => spt.Sku)
                .IsUnique()
                .HasFilter("[IsDeleted] = 0")
                .HasDatabaseName("IX_ServiceProductTypes_Sku");


            // ServiceProductTypes relationships
            modelBuilder.Entity<ServiceProductType>()
                .HasOne(spt => spt.Organisation)
                .WithMany(o => o.ServiceProducts)
                .HasForeignKey(spt => spt.OrganisationId)
                .OnDelete(DeleteBehavior.Restrict);

            // Product types form a tree through ParentServiceProductTypeId. Restrict stops a
            // parent being deleted while it has children, and the index below serves fetching a
            // parent's children. The SKU index above is unique only among rows with IsDeleted = 0,
            // so a SKU freed by a soft delete can be reused.
            modelBuilder.Entity<ServiceProductType>()
                .HasOne(spt => spt.ParentServiceProductType)
                .WithMany(spt => spt.ChildServiceProductTypes)
                .HasForeignKey(spt => spt.ParentServiceProductTypeId)
                .OnDelete(DeleteBehavior.Restrict);

            modelBuilder.Entity<ServiceProductType>()
                .HasIndex(spt => spt.ParentServiceProductTypeId)
                .HasDatabaseName("IX_ServiceProductTypes_ParentServiceProductTypeId");

            // OrganisationPriceBook join entity relationships
            modelBuilder.Entity<OrganisationPriceBook>()
                .HasOne(opb => opb.Organisation)
                .WithMany(o => o.PriceBookAssignments)
                .HasForeignKey(opb => opb.OrganisationId)
                .OnDelete(DeleteBehavior.Restrict);

            modelBuilder.Entity<OrganisationPriceBook>()
                .HasOne(opb => opb.PriceBook)
                .WithMany(pb => pb.OrganisationAssignments)
                .HasForeignKey(opb => opb.PriceBookId)
                .OnDelete(DeleteBehavior.Restrict);

            // An assignment also records which organisation made it; as the second Organisation
            // link on the row it stays Restrict. The unique pair index below allows a price book
            // once per organisation.
            modelBuilder.Entity<OrganisationPriceBook>()
                .HasOne(opb => opb.AssignedByOrganisation)
                .WithMany()
                .HasForeignKey(opb => opb.AssignedByOrganisationId)
                .OnDelete(DeleteBehavior.Restrict);

            modelBuilder.Entity<OrganisationPriceBook>()
                .HasIndex(opb => new { opb.OrganisationId, opb.PriceBookId })
                .IsUnique()
                .HasDatabaseName("IX_OrganisationPriceBooks_OrgId_PriceBookId");

            // PriceBookEntry -> ServiceProductType
            modelBuilder.Entity<PriceBookEntry>()
                .HasOne(pbe => pbe.ServiceProductType)
                .WithMany(spt => spt.PriceBookEntries)
                .HasForeignKey(pbe => pbe.ServiceProductTypeId)
                .OnDelete(DeleteBehavior.Restrict);

            // Fttx products belong to a connectivity carrier. The unique index allows each product
            // code once per carrier, while two carriers may use the same code.
            modelBuilder.Entity<ConnectivityCarrierFttxProduct>()
                .HasOne(ccfp => ccfp.ConnectivityCarrier)
                .WithMany(cc => cc.FttxProducts)
                .HasForeignKey(ccfp => ccfp.ConnectivityCarrierId)
                .OnDelete(DeleteBehavior.Restrict);
            
            modelBuilder.Entity<ConnectivityCarrierFttxProduct>()
                .HasIndex(ccfp => new {ccfp.ConnectivityCarrierId, ccfp.Code})
                .IsUnique()
                .HasDatabaseName("IX_ConnectivityCarrierFttxProducts_CarrierId_Code");
            
            // Mappings join a product type to a carrier fttx product; the unique pair index below
            // allows each combination once.
            modelBuilder.Entity<ServiceProductCarrierMapping>()
                .HasOne(spcm => spcm.ServiceProductType)
                .WithMany()
                .HasForeignKey(spcm => spcm.ServiceProductTypeId)
                .OnDelete(DeleteBehavior.Restrict);
            
            modelBuilder.Entity<ServiceProductCarrierMapping>()
                .HasOne(spcm => spcm.ConnectivityCarrierFttxProduct)
                .WithMany(ccfp => ccfp.ServiceProductMappings)
                .HasForeignKey(spcm => spcm.ConnectivityCarrierFttxProductId)
                .OnDelete(DeleteBehavior.Restrict);

            // This collection is keyed by the same ServiceProductTypeId property used by the
            // mapping's ServiceProductType link above.
            modelBuilder.Entity<ConnectivityServiceProductType>()
                .HasMany(cspt => cspt.CarrierProductMappings)
                .WithOne()
                .HasForeignKey(spcm => spcm.ServiceProductTypeId);

            modelBuilder.Entity<ServiceProductCarrierMapping>()
                .HasIndex(spcm => new {spcm.ServiceProductTypeId, spcm.ConnectivityCarrierFttxProductId})
                .IsUnique()
                .HasDatabaseName("IX_ServiceProductCarrierMappings_ProductId_CarrierProductId");

            // Ticketing & Support Configuration
            modelBuilder.Entity<TicketAttachment>(entity =>
            {
                // This block is past the Restrict loop, so Cascade stands: deleting a ticket
                // message removes its attachments.
                entity.HasOne(ta => ta.TicketMessage)
                    .WithMany(tm => tm.Attachments)
                    .HasForeignKey(ta => ta.TicketMessageId)
                    .OnDelete(DeleteBehavior.Cascade);
            });

            // Linked entities are found by ticket, or by (EntityType, EntityId) to list the
            // tickets attached to one entity. Restrict means a ticket with links cannot be deleted
            // until they are removed.
            modelBuilder.Entity<TicketLinkedEntity>(b =>
            {
                b.HasIndex(x => x.TicketId);
                b.HasIndex(x => new { x.EntityType, x.EntityId });
                b.HasOne(x => x.Ticket).WithMany(t => t.LinkedEntities).HasForeignKey(x => x.TicketId).OnDelete(DeleteBehavior.Restrict);
            });

            // Canned responses and tagged ticket users.
            ConfigureSupportDeskEntities(modelBuilder);

            // These helpers run after the Restrict loop, so any delete behaviour they set is kept.
            ConfigureResourceSystem(modelBuilder);
            ConfigureCarrierRateSheet(modelBuilder);
            ConfigureCarrierRateEntry(modelBuilder);
            ConfigureCallBundleEntities(modelBuilder);
            ConfigureDestinationGroupEntities(modelBuilder);
            ConfigureDestinationGroupMappingEntities(modelBuilder);


            // AreaCodes
            modelBuilder.Entity<AreaCode>(entity =>
            {
                entity.ToTable("AreaCodes");
            });

            // SIM / mobile SMS cluster configuration
            modelBuilder.Entity<MobileCarrier>(entity =>
            {
                // A carrier cannot be deleted while SIMs reference it.
                entity.HasMany(mc => mc.Sims)
                    .WithOne(sim => sim.MobileCarrier)
                    .HasForeignKey(sim => sim.MobileCarrierId)
                    .OnDelete(DeleteBehavior.Restrict);
            });

            // A SIM solution with SIMs or IP allocations cannot be deleted. The organisation, VRF
            // and default coverage profile it names cannot be deleted while it references them.
            // All five links are Restrict.
            modelBuilder.Entity<SimSolution>(entity =>
            {
                entity.HasOne(simSolution => simSolution.Organisation)
                    .WithMany()
                    .HasForeignKey(simSolution => simSolution.OrganisationId)
                    .OnDelete(DeleteBehavior.Restrict);

                entity.HasMany(simSolution => simSolution.Sims)
                    .WithOne(sim => sim.SimSolution)
                    .HasForeignKey(sim => sim.SimSolutionId)
                    .OnDelete(DeleteBehavior.Restrict);

                entity.HasOne(simSolution => simSolution.Vrf)
                    .WithMany()
                    .HasForeignKey(simSolution => simSolution.VrfId)
                    .OnDelete(DeleteBehavior.Restrict);
                entity.HasOne(simSolution => simSolution.DefaultCoverageProfile)
                    .WithMany()
                    .HasForeignKey(simSolution => simSolution.DefaultCoverageProfileId)
                    .OnDelete(DeleteBehavior.Restrict);

                entity.HasMany(simSolution => simSolution.IpAllocations)
                    .WithOne(ip => ip.SimSolution)
                    .HasForeignKey(ip => ip.SimSolutionId)
                    .OnDelete(DeleteBehavior.Restrict);
            });

            // ICCID and IMSI are each unique across all SIMs, so a second record for the same card
            // fails on insert. The carrier-and-status index serves listing one carrier's SIMs by
            // status.
            modelBuilder.Entity<Sim>(entity =>
            {
                entity.HasIndex(sim => sim.ICCID)
                    .IsUnique()
                    .HasDatabaseName("IX_Sims_ICCID");

                entity.HasIndex(sim => sim.IMSI)
                    .IsUnique()
                    .HasDatabaseName("IX_Sims_IMSI");

                entity.HasIndex(sim => new { sim.MobileCarrierId, sim.Status })
                    .HasDatabaseName("IX_Sims_CarrierId_Status");
            });

            // An APN may be private to an organisation. Name and PrivateOrganisationId are indexed
            // but not unique.
            modelBuilder.Entity<Apn>(entity =>
            {
                entity.HasOne(apn => apn.PrivateOrganisation)
                    .WithMany()
                    .HasForeignKey(apn => apn.PrivateOrganisationId)
                    .OnDelete(DeleteBehavior.Restrict);

                entity.HasIndex(apn => apn.Name)
                    .HasDatabaseName("IX_Apns_Name");
                entity.HasIndex(apn => apn.PrivateOrganisationId)
                    .HasDatabaseName("IX_Apns_PrivateOrganisationId");
            });

            modelBuilder.Entity<SimCarrierApn>(entity =>
            {
                entity.HasOne(sca => sca.MobileCarrier)
                    .WithMany()
                    .HasForeignKey(sca => sca.MobileCarrierId)
                    .OnDelete(DeleteBehavior.Restrict);

                entity.HasOne(sca => sca.Apn)
                    .WithMany(apn => apn.CarrierApns)
                    .HasForeignKey(sca => sca.ApnId)
                    .OnDelete(DeleteBehavior.Restrict);

                // Each APN is attached to a given carrier once.
                entity.HasIndex(sca => new { sca.MobileCarrierId, sca.ApnId })
                    .IsUnique()
                    .HasDatabaseName("IX_SimCarrierApns_CarrierId_ApnId");
            });

            // An allocation records a SIM, whom it is allocated to, who allocated it, and two
            // product types; every link is Restrict.
            modelBuilder.Entity<SimAllocation>(entity =>
            {
                entity.HasOne(sa => sa.Sim)
                    .WithMany(sim => sim.Allocations)
                    .HasForeignKey(sa => sa.SimId)
                    .OnDelete(DeleteBehavior.Restrict);

                entity.HasOne(sa => sa.AllocatedTo)
                    .WithMany()
                    .HasForeignKey(sa => sa.AllocatedToId)
                    .OnDelete(DeleteBehavior.Restrict);

                entity.HasOne(sa => sa.AllocatedBy)
                    .WithMany()
                    .HasForeignKey(sa => sa.AllocatedById)
                    .OnDelete(DeleteBehavior.Restrict);

                entity.HasOne(sa => sa.HardwareProductType)
                    .WithMany()
                    .HasForeignKey(sa => sa.HardwareProductTypeId)
                    .OnDelete(DeleteBehavior.Restrict);

                entity.HasOne(sa => sa.DataProductType)
                    .WithMany()
                    .HasForeignKey(sa => sa.DataProductTypeId)
                    .OnDelete(DeleteBehavior.Restrict);

                // These indexes serve a SIM's allocations to one holder, a holder's allocations,
                // and allocations by data product type.
                entity.HasIndex(sa => new { sa.SimId, sa.AllocatedToId })
                    .HasDatabaseName("IX_SimAllocations_SimId_AllocatedToId");

                entity.HasIndex(sa => sa.AllocatedToId)
                    .HasDatabaseName("IX_SimAllocations_AllocatedToId");

                entity.HasIndex(sa => sa.DataProductTypeId)
                    .HasDatabaseName("IX_SimAllocations_DataProductTypeId");

                // Only rows with PrimaryAllocation = 1 and IsDeleted = 0 are in this unique index,
                // so a SIM has at most one live primary allocation. SIM 20 may have any number of
                // non-primary or deleted rows. A second live primary row fails on insert until the
                // first is unmarked or soft-deleted.
                entity.HasIndex(sa => new { sa.SimId, sa.PrimaryAllocation })
                    .IsUnique()
                    .HasFilter("[PrimaryAllocation] = 1 AND [IsDeleted] = 0")
                    .HasDatabaseName("IX_SimAllocations_SimId_PrimaryAllocation");
            });

            // One dashboard preference per user per dashboard type; a second row for the same pair
            // fails on insert.
            modelBuilder.Entity<UserDashboardPreference>()
                .HasIndex(udp => new { udp.UserId, udp.DashboardType })
                .IsUnique()
                .HasDatabaseName("IX_UserDashboardPreferences_UserId_DashboardType");

            modelBuilder.Entity<NotificationSubscription>()
                .HasIndex(ns => new { ns.UserId, ns.NotificationType })
                .IsUnique()
                .HasDatabaseName("IX_NotificationSubscriptions_UserId_NotificationType");

            // TrunkGroup - Organisation relationship (one-to-many)
            modelBuilder.Entity<TrunkGroup>()
                .HasOne(tg => tg.Organisation)
                .WithMany(o => o.TrunkGroups)
                .HasForeignKey(tg => tg.OrganisationId)
                .OnDelete(DeleteBehavior.Restrict);

            // Organisation - default TrunkGroup relationship
            modelBuilder.Entity<Organisation>()
                .HasOne(o => o.DefaultTrunkGroup)
                .WithMany(tg => tg.OrganisationsUsingAsDefault)
                .HasForeignKey(o => o.DefaultTrunkGroupId)
                .OnDelete(DeleteBehavior.Restrict);

            // TrunkGroupMember - TrunkGroup relationship (many-to-one)
            modelBuilder.Entity<TrunkGroupMember>()
                .HasOne(tgm => tgm.TrunkGroup)
                .WithMany(tg => tg.Members)
                .HasForeignKey(tgm => tgm.TrunkGroupId)
                .OnDelete(DeleteBehavior.Cascade);

            // TrunkGroupMember - VoiceCarrier relationship (many-to-one, required)
            modelBuilder.Entity<TrunkGroupMember>()
                .HasOne(tgm => tgm.VoiceCarrier)
                .WithMany(vc => vc.TrunkGroupMemberships)
                .HasForeignKey(tgm => tgm.VoiceCarrierId)
                .OnDelete(DeleteBehavior.Restrict)
                .IsRequired();

            // CustomerSipTrunk - TrunkGroup relationship (many-to-one)
            modelBuilder.Entity<CustomerSipTrunk>()
                .HasOne(cst => cst.TrunkGroup)
                .WithMany(tg => tg.CustomerTrunks)
                .HasForeignKey(cst => cst.TrunkGroupId)
                .OnDelete(DeleteBehavior.Restrict)
                .IsRequired();

            // Indexes for performance
            modelBuilder.Entity<TrunkGroupMember>()
                .HasIndex(tgm => new { tgm.TrunkGroupId, tgm.Priority, tgm.IsActive })
                .HasDatabaseName("IX_TrunkGroupMembers_TrunkGroupId_Priority_IsActive");

            // OrganisationPermittedTrunkGroup - explicit admin junction. Rows are removed
            // when either the Organisation or the TrunkGroup is deleted.
            modelBuilder.Entity<OrganisationPermittedTrunkGroup>()
                .HasOne(optg => optg.Organisation)
                .WithMany(o => o.PermittedTrunkGroups)
                .HasForeignKey(optg => optg.OrganisationId)
                .OnDelete(DeleteBehavior.Cascade);

            // The trunk group configuration around here runs after the Restrict loop, so its
            // Cascade settings stand. Deleting a trunk group removes its members, and deleting an
            // organisation or a trunk group removes its permitted-trunk-group rows. A voice
            // carrier cannot be deleted while it is a member of any group.
            modelBuilder.Entity<OrganisationPermittedTrunkGroup>()
                .HasOne(optg => optg.TrunkGroup)
                .WithMany(tg => tg.PermittedOrganisations)
                .HasForeignKey(optg => optg.TrunkGroupId)
                .OnDelete(DeleteBehavior.Cascade);

            // An organisation may be permitted a given trunk group once.
            modelBuilder.Entity<OrganisationPermittedTrunkGroup>()
                .HasIndex(optg => new { optg.OrganisationId, optg.TrunkGroupId })
                .IsUnique()
                .HasDatabaseName("IX_OrganisationPermittedTrunkGroups_OrgId_TrunkGroupId");

            // PhoneSystem -> TrunkGroup (many-to-one). Deleting a TrunkGroup is blocked
            // while a PhoneSystem still references it.
            modelBuilder.Entity<PhoneSystem>()
                .HasOne(ps => ps.TrunkGroup)
                .WithMany(tg => tg.PhoneSystems)
                .HasForeignKey(ps => ps.TrunkGroupId)
                .OnDelete(DeleteBehavior.Restrict);

            // SingleLine.TrunkGroup (explicit override). TrunkGroup deletion is
            // blocked while a SingleLine still references it.
            modelBuilder.Entity<SingleLine>()
                .HasOne(sl => sl.TrunkGroup)
                .WithMany(tg => tg.SingleLines)
                .HasForeignKey(sl => sl.TrunkGroupId)
                .OnDelete(DeleteBehavior.Restrict);

            // CustomerSipTrunk - Organisation relationship (many-to-one)
            modelBuilder.Entity<CustomerSipTrunk>()
                .HasOne(cst => cst.Organisation)
                .WithMany(o => o.CustomerSipTrunks)
                .HasForeignKey(cst => cst.OrganisationId)
                .OnDelete(DeleteBehavior.Restrict);

            // CustomerSipTrunk can authenticate against an X509CertificateCredential.
            modelBuilder.Entity<CustomerSipTrunk>()
                .HasOne(cst => cst.ClientCertificateCredential)
                .WithMany()
                .HasForeignKey(cst => cst.ClientCertificateCredentialId)
                .OnDelete(DeleteBehavior.Restrict);

            // Destination Barring — Organisation- and PhoneSystem-scoped rules.
            modelBuilder.Entity<DestinationBarringRule>()
                .HasOne(dbr => dbr.Organisation)
                .WithMany(o => o.DestinationBarringRules)
                .HasForeignKey(dbr => dbr.OrganisationId)
                .OnDelete(DeleteBehavior.Cascade);

            // Barring rules cascade from both their organisation and their phone system. The two
            // indexes lead with the scope column, then Priority and IsActive, so rules for one
            // phone system or one organisation are read in priority order.
            modelBuilder.Entity<DestinationBarringRule>()
                .HasOne(dbr => dbr.PhoneSystem)
                .WithMany(ps => ps.DestinationBarringRules)
                .HasForeignKey(dbr => dbr.PhoneSystemId)
                .OnDelete(DeleteBehavior.Cascade);

            // Evaluation lookup indexes, one per scope (PhoneSystem and Organisation).
            modelBuilder.Entity<DestinationBarringRule>()
                .HasIndex(dbr => new { dbr.PhoneSystemId, dbr.Priority, dbr.IsActive })
                .HasDatabaseName("IX_DestinationBarringRules_PhoneSystemId_Priority_IsActive");

            modelBuilder.Entity<DestinationBarringRule>()
                .HasIndex(dbr => new { dbr.OrganisationId, dbr.Priority, dbr.IsActive })
                .HasDatabaseName("IX_DestinationBarringRules_OrganisationId_Priority_IsActive");

            // Order is a TPH root discriminated by ProductArea
            modelBuilder.Entity<Order>()
                .HasDiscriminator<ProductArea>(o => o.ProductArea)
                .HasValue<ConnectivityOrder>(ProductArea.Connectivity)
                .HasValue<VoiceOrder>(ProductArea.Voice)
                .HasValue<SimOrder>(ProductArea.Sims)
                .HasValue<HostingOrder>(ProductArea.HostingAndDomains);

            // Order relationships - placing organisation FK
            modelBuilder.Entity<Order>()
                .HasOne(o => o.Organisation)
                .WithMany()
                .HasForeignKey(o => o.OrganisationId)
                .OnDelete(DeleteBehavior.Restrict);

            // Order relationships - the integration owner organisation
            modelBuilder.Entity<Order>()
                .HasOne(o => o.IntegrationOwnerOrganisation)
                .WithMany()
                .HasForeignKey(o => o.IntegrationOwnerOrganisationId)
                .OnDelete(DeleteBehavior.Restrict);

            // Order indexes
            modelBuilder.Entity<Order>()
                .HasIndex(o => new { o.Status, o.CreatedAtUtc })
                .HasDatabaseName("IX_Orders_Status_CreatedAtUtc");

            // The ProductArea property itself is the discriminator configured above, so orders of
            // all four product areas share these indexes. Reference below is unique across all of
            // them.
            modelBuilder.Entity<Order>()
                .HasIndex(o => o.OrganisationId)
                .HasDatabaseName("IX_Orders_OrganisationId");

            modelBuilder.Entity<Order>()
                .HasIndex(o => o.IntegrationOwnerOrganisationId)
                .HasDatabaseName("IX_Orders_IntegrationOwnerOrganisationId");

            modelBuilder.Entity<Order>()
                .HasIndex(o => o.Reference)
                .IsUnique()
                .HasDatabaseName("IX_Orders_Reference");

            // Items, journey steps, events, approvals and metadata cascade from their order, so
            // deleting an order removes them. Links between those children are NoAction or
            // Restrict. A second cascade from the order through a child, such as order to item to
            // step, would give SQL Server two delete paths into one table.
            modelBuilder.Entity<OrderItem>()
                .HasOne(oi => oi.Order)
                .WithMany(o => o.OrderItems)
                .HasForeignKey(oi => oi.OrderId)
                .OnDelete(DeleteBehavior.Cascade);

            // The product type and carrier on an item are Restrict, so neither can be deleted
            // while an order item names it.
            modelBuilder.Entity<OrderItem>()
                .HasOne(oi => oi.ServiceProductType)
                .WithMany()
                .HasForeignKey(oi => oi.ServiceProductTypeId)
                .OnDelete(DeleteBehavior.Restrict);

            modelBuilder.Entity<OrderItem>()
                .HasOne(oi => oi.Carrier)
                .WithMany()
                .HasForeignKey(oi => oi.CarrierId)
                .OnDelete(DeleteBehavior.Restrict);

            modelBuilder.Entity<OrderJourneyStep>()
                .HasOne(ojs => ojs.Order)
                .WithMany(o => o.JourneySteps)
                .HasForeignKey(ojs => ojs.OrderId)
                .OnDelete(DeleteBehavior.Cascade);

            // NoAction: an item cannot be deleted on its own while a journey step still points at
            // it.
            modelBuilder.Entity<OrderJourneyStep>()
                .HasOne(ojs => ojs.OrderItem)
                .WithMany()
                .HasForeignKey(ojs => ojs.OrderItemId)
                .OnDelete(DeleteBehavior.NoAction);

            // Serves reading one order's steps by status in StepSequence order.
            modelBuilder.Entity<OrderJourneyStep>()
                .HasIndex(ojs => new { ojs.OrderId, ojs.Status, ojs.StepSequence })
                .HasDatabaseName("IX_OrderJourneySteps_OrderId_Status_Sequence");

            modelBuilder.Entity<OrderEvent>()
                .HasOne(oe => oe.Order)
                .WithMany(o => o.Events)
                .HasForeignKey(oe => oe.OrderId)
                .OnDelete(DeleteBehavior.Cascade);

            // Filtered index on (OrderId, ExternalId) for externally synced notes;
            // native notes carry a null ExternalId and are left out of the index.
            modelBuilder.Entity<OrderNote>()
                .HasIndex(n => new { n.OrderId, n.ExternalId })
                .HasFilter("[ExternalId] IS NOT NULL")
                .HasDatabaseName("IX_OrderNotes_OrderId_ExternalId");

            // An event may belong to a journey step; Restrict stops a step with events being
            // deleted on its own. The user link below is SetNull and stays so, since this is past
            // the Restrict loop: deleting the user clears TriggeredByUserId and keeps the event.
            modelBuilder.Entity<OrderEvent>()
                .HasOne(oe => oe.JourneyStep)
                .WithMany(ojs => ojs.Events)
                .HasForeignKey(oe => oe.JourneyStepId)
                .OnDelete(DeleteBehavior.Restrict);

            modelBuilder.Entity<OrderEvent>()
                .HasOne(oe => oe.TriggeredByUser)
                .WithMany()
                .HasForeignKey(oe => oe.TriggeredByUserId)
                .OnDelete(DeleteBehavior.SetNull);

            modelBuilder.Entity<OrderEvent>()
                .HasOne(oe => oe.Carrier)
                .WithMany()
                .HasForeignKey(oe => oe.CarrierId)
                .OnDelete(DeleteBehavior.Restrict);

            // Reads one order's events in time order.
            modelBuilder.Entity<OrderEvent>()
                .HasIndex(oe => new { oe.OrderId, oe.OccurredAtUtc })
                .HasDatabaseName("IX_OrderEvents_OrderId_OccurredAtUtc");

            modelBuilder.Entity<OrderApproval>()
                .HasOne(oa => oa.Order)
                .WithMany(o => o.Approvals)
                .HasForeignKey(oa => oa.OrderId)
                .OnDelete(DeleteBehavior.Cascade);

            // An approval names the approving organisation, which is Restrict, and the approving
            // user, whose id is cleared to null when the user is deleted. The indexes serve an
            // approver's queue by status and an order's approvals by level.
            modelBuilder.Entity<OrderApproval>()
                .HasOne(oa => oa.ApproverOrganisation)
                .WithMany()
                .HasForeignKey(oa => oa.ApproverOrganisationId)
                .OnDelete(DeleteBehavior.Restrict);

            modelBuilder.Entity<OrderApproval>()
                .HasOne(oa => oa.ApprovedByUser)
                .WithMany()
                .HasForeignKey(oa => oa.ApprovedByUserId)
                .OnDelete(DeleteBehavior.SetNull);

            modelBuilder.Entity<OrderApproval>()
                .HasIndex(oa => new { oa.ApproverOrganisationId, oa.Status })
                .HasDatabaseName("IX_OrderApprovals_ApproverOrgId_Status");

            modelBuilder.Entity<OrderApproval>()
                .HasIndex(oa => new { oa.OrderId, oa.ApprovalLevel })
                .HasDatabaseName("IX_OrderApprovals_OrderId_Level");

            // Approval settings cascade from their organisation, and the unique index allows one
            // settings row per organisation.
            modelBuilder.Entity<OrganisationOrderApprovalSettings>()
                .HasOne(ooas => ooas.Organisation)
                .WithMany()
                .HasForeignKey(ooas => ooas.OrganisationId)
                .OnDelete(DeleteBehavior.Cascade);

            modelBuilder.Entity<OrganisationOrderApprovalSettings>()
                .HasIndex(ooas => ooas.OrganisationId)
                .IsUnique()
                .HasDatabaseName("IX_OrganisationOrderApprovalSettings_OrganisationId");

            modelBuilder.Entity<OrderMetadata>()
                .HasOne(om => om.Order)
                .WithMany(o => o.Metadata)
                .HasForeignKey(om => om.OrderId)
                .OnDelete(DeleteBehavior.Cascade);

            // NoAction on the step that set a value avoids a second cascade path from the order
            // into this table. The unique (OrderId, Key) index allows one value per key per order,
            // so writing a key that already exists must update the row. The Key index serves
            // lookups by key across orders.
            modelBuilder.Entity<OrderMetadata>()
                .HasOne(om => om.SetByJourneyStep)
                .WithMany()
                .HasForeignKey(om => om.SetByJourneyStepId)
                .OnDelete(DeleteBehavior.NoAction);

            modelBuilder.Entity<OrderMetadata>()
                .HasIndex(om => new { om.OrderId, om.Key })
                .IsUnique()
                .HasDatabaseName("IX_OrderMetadata_OrderId_Key");

            modelBuilder.Entity<OrderMetadata>()
                .HasIndex(om => om.Key)
                .HasDatabaseName("IX_OrderMetadata_Key");

            // A site belongs to an end-user organisation through EndUserOrgId. The filtered index
            // below covers only live sites, those with IsDeleted = 0.
            modelBuilder.Entity<Site>()
                .HasOne(s => s.Organisation)
                .WithMany()
                .HasForeignKey(s => s.EndUserOrgId)
                .OnDelete(DeleteBehavior.Restrict);

            modelBuilder.Entity<Site>()
                .HasIndex(s => s.EndUserOrgId)
                .HasDatabaseName("IX_Sites_EndUserOrgId");

            modelBuilder.Entity<Site>()
                .HasIndex(s => new { s.EndUserOrgId, s.IsDeleted })
                .HasFilter("[IsDeleted] = 0")
                .HasDatabaseName("IX_Sites_EndUserOrgId_IsDeleted");

            // -----------------------------
            // SupervisorDevice relationships
            // -----------------------------
            // InstallerOrg and ArcOrg are independent optional navigations to Organisation.
            modelBuilder.Entity<SupervisorDevice>()
                .HasOne(sd => sd.Site)
                .WithMany(s => s.SupervisorDevices)
                .HasForeignKey(sd => sd.SiteId)
                .OnDelete(DeleteBehavior.Restrict);

            // InstallerOrg and ArcOrg are both optional and both Restrict: an organisation cannot
            // be deleted while it is named on any device in either role.
            modelBuilder.Entity<SupervisorDevice>()
                .HasOne(sd => sd.InstallerOrg)
                .WithMany()
                .HasForeignKey(sd => sd.InstallerOrgId)
                .IsRequired(false)
                .OnDelete(DeleteBehavior.Restrict);

            modelBuilder.Entity<SupervisorDevice>()
                .HasOne(sd => sd.ArcOrg)
                .WithMany()
                .HasForeignKey(sd => sd.ArcOrgId)
                .IsRequired(false)
                .OnDelete(DeleteBehavior.Restrict);

            // CommissionedByUser has no inverse navigation on ApplicationUser.
            modelBuilder.Entity<SupervisorDevice>()
                .HasOne(sd => sd.CommissionedByUser)
                .WithMany()
                .HasForeignKey(sd => sd.CommissionedByUserId)
                .IsRequired(false)
                .OnDelete(DeleteBehavior.Restrict);

            // Serve listing the devices that name one organisation as InstallerOrg or as ArcOrg.
            modelBuilder.Entity<SupervisorDevice>()
                .HasIndex(sd => sd.InstallerOrgId)
                .HasDatabaseName("IX_SupervisorDevices_InstallerOrgId");

            modelBuilder.Entity<SupervisorDevice>()
                .HasIndex(sd => sd.ArcOrgId)
                .HasDatabaseName("IX_SupervisorDevices_ArcOrgId");

            // -----------------------------
            // SupervisorDevice <-> SupervisorCertificate 1:1
            // The FK lives on the device side (CertificateId -> SupervisorCertificate.Id).
            // -----------------------------
            modelBuilder.Entity<SupervisorDevice>()
                .HasOne(sd => sd.Certificate)
                .WithOne(sc => sc.SupervisorDevice)
                .HasForeignKey<SupervisorDevice>(sd => sd.CertificateId)
                .OnDelete(DeleteBehavior.Restrict);

            // Primary and secondary SIMs are two links to the same SIM table, both Restrict, so a
            // SIM cannot be deleted while a device uses it in either slot.
            modelBuilder.Entity<SupervisorDevice>()
                .HasOne(sd => sd.PrimarySim)
                .WithMany()
                .HasForeignKey(sd => sd.PrimarySimId)
                .OnDelete(DeleteBehavior.Restrict);

            modelBuilder.Entity<SupervisorDevice>()
                .HasOne(sd => sd.SecondarySim)
                .WithMany()
                .HasForeignKey(sd => sd.SecondarySimId)
                .OnDelete(DeleteBehavior.Restrict);

            // SerialNumber is unique across all devices. The other two indexes serve per-site
            // status listings and lookups by provisioning state.
            modelBuilder.Entity<SupervisorDevice>()
                .HasIndex(sd => sd.SerialNumber)
                .IsUnique()
                .HasDatabaseName("IX_SupervisorDevices_SerialNumber");

            modelBuilder.Entity<SupervisorDevice>()
                .HasIndex(sd => new { sd.SiteId, sd.Status })
                .HasDatabaseName("IX_SupervisorDevices_SiteId_Status");

            modelBuilder.Entity<SupervisorDevice>()
                .HasIndex(sd => sd.ProvisioningState)
                .HasDatabaseName("IX_SupervisorDevices_ProvisioningState");

            // -----------------------------
            // SupervisorCertificate indexes
            // Thumbprint is unique; NotAfter is indexed for expiry lookups.
            // -----------------------------
            modelBuilder.Entity<SupervisorCertificate>()
                .HasIndex(sc => sc.Thumbprint)
                .IsUnique()
                .HasDatabaseName("IX_SupervisorCertificates_Thumbprint");

            // NotAfter is indexed so certificates can be found by expiry date range. The device
            // side holds the one-to-one key, so a certificate cannot be deleted while a device
            // references it.
            modelBuilder.Entity<SupervisorCertificate>()
                .HasIndex(sc => sc.NotAfter)
                .HasDatabaseName("IX_SupervisorCertificates_NotAfter");

            // -----------------------------
            // Sensor configuration
            // -----------------------------
            // Sensor links to its Organisation, Site, Appliance and the SupervisorDevice
            // that last reported it (LastHeardByDeviceId).
            modelBuilder.Entity<Sensor>()
                .HasOne(s => s.Organisation)
                .WithMany()
                .HasForeignKey(s => s.OrganisationId)
                .IsRequired(false)
                .OnDelete(DeleteBehavior.Restrict);

            // Site and organisation are optional on a sensor. The appliance and last-heard-by
            // device links are Restrict too. A supervisor device cannot be deleted while any
            // sensor names it as last heard by, even though the device's alerts, paths and path
            // history cascade.
            modelBuilder.Entity<Sensor>()
                .HasOne(s => s.Site)
                .WithMany(st => st.Sensors)
                .HasForeignKey(s => s.SiteId)
                .IsRequired(false)
                .OnDelete(DeleteBehavior.Restrict);

            modelBuilder.Entity<Sensor>()
                .HasOne(s => s.Appliance)
                .WithMany(a => a.Sensors)
                .HasForeignKey(s => s.ApplianceId)
                .OnDelete(DeleteBehavior.Restrict);

            modelBuilder.Entity<Sensor>()
                .HasOne(s => s.LastHeardByDevice)
                .WithMany()
                .HasForeignKey(s => s.LastHeardByDeviceId)
                .OnDelete(DeleteBehavior.Restrict);

            // HardwareIdentifier is unique across all sensors. The composite index serves per-site
            // listings by type and discovery state, and the filtered one covers only live sensors.
            modelBuilder.Entity<Sensor>()
                .HasIndex(s => s.HardwareIdentifier)
                .IsUnique()
                .HasDatabaseName("IX_Sensors_HardwareIdentifier");

            modelBuilder.Entity<Sensor>()
                .HasIndex(s => new
                {
                    s.SiteId,
                    s.SensorType,
                    s.DiscoveryState
                })
                .HasDatabaseName("IX_Sensors_SiteId_SensorType_DiscoveryState");

            modelBuilder.Entity<Sensor>()
                .HasIndex(s => new { s.SiteId, s.IsDeleted })
                .HasFilter("[IsDeleted] = 0")
                .HasDatabaseName("IX_Sensors_SiteId_IsDeleted");

            // -----------------------------
            // Appliance configuration
            // -----------------------------
            modelBuilder.Entity<Appliance>()
                .HasOne(a => a.Site)
                .WithMany(s => s.Appliances)
                .HasForeignKey(a => a.SiteId)
                .OnDelete(DeleteBehavior.Restrict);

            // Appliances belong to a site through a Restrict link. The filtered index covers only
            // live appliances.
            modelBuilder.Entity<Appliance>()
                .HasIndex(a => new { a.SiteId, a.ApplianceType })
                .HasDatabaseName("IX_Appliances_SiteId_ApplianceType");

            modelBuilder.Entity<Appliance>()
                .HasIndex(a => new { a.SiteId, a.IsDeleted })
                .HasFilter("[IsDeleted] = 0")
                .HasDatabaseName("IX_Appliances_SiteId_IsDeleted");

            // -----------------------------
            // SupervisorAlert configuration
            // -----------------------------
            modelBuilder.Entity<SupervisorAlert>()
                .HasOne(sa => sa.SupervisorDevice)
                .WithMany(sd => sd.Alerts)
                .HasForeignKey(sa => sa.SupervisorDeviceId)
                .OnDelete(DeleteBehavior.Cascade);

            // Alerts cascade with their device. The acknowledging user is Restrict, so a user who
            // acknowledged alerts cannot be deleted while those alerts remain.
            modelBuilder.Entity<SupervisorAlert>()
                .HasOne(sa => sa.AcknowledgedByUser)
                .WithMany()
                .HasForeignKey(sa => sa.AcknowledgedByUserId)
                .OnDelete(DeleteBehavior.Restrict);

            // Reads one device's alerts in creation order; the filtered index below holds only
            // active alerts.
            modelBuilder.Entity<SupervisorAlert>()
                .HasIndex(sa => new { sa.SupervisorDeviceId, sa.CreatedAtUtc })
                .HasDatabaseName("IX_SupervisorAlerts_DeviceId_CreatedAtUtc");

            modelBuilder.Entity<SupervisorAlert>()
                .HasIndex(sa => sa.IsActive)
                .HasFilter("[IsActive] = 1")
                .HasDatabaseName("IX_SupervisorAlerts_IsActive");

            // Latitude and longitude use precision 9, scale 6: three digits before the point and
            // six after, enough for -180.000000 to 180.000000.
            modelBuilder.Entity<Site>()
                .Property(s => s.Latitude)
                .HasPrecision(9, 6);
            
            modelBuilder.Entity<Site>()
                .Property(s => s.Longitude)
                .HasPrecision(9, 6);

            // -----------------------------
            // InstallerSiteOverlay configuration
            // -----------------------------
            modelBuilder.Entity<InstallerSiteOverlay>()
                .HasOne(o => o.Site)
                .WithMany(s => s.InstallerOverlays)
                .HasForeignKey(o => o.SiteId)
                .OnDelete(DeleteBehavior.Cascade);

            // Overlays cascade from their site but are Restrict toward the installer organisation;
            // each installer has at most one overlay per site.
            modelBuilder.Entity<InstallerSiteOverlay>()
                .HasOne(o => o.InstallerOrg)
                .WithMany()
                .HasForeignKey(o => o.InstallerOrgId)
                .OnDelete(DeleteBehavior.Restrict);

            modelBuilder.Entity<InstallerSiteOverlay>()
                .HasIndex(o => new { o.SiteId, o.InstallerOrgId })
                .IsUnique()
                .HasDatabaseName("IX_InstallerSiteOverlays_SiteId_InstallerOrgId");

            modelBuilder.Entity<SiteMembership>()
                .HasOne(m => m.Site)
                .WithMany(s => s.Memberships)
                .HasForeignKey(m => m.SiteId)
                .OnDelete(DeleteBehavior.Cascade);

            // Memberships cascade from the site. The user is Restrict, so a user with site
            // memberships cannot be deleted until they are removed, and each user joins a site
            // once.
            modelBuilder.Entity<SiteMembership>()
                .HasOne(m => m.User)
                .WithMany()
                .HasForeignKey(m => m.UserId)
                .OnDelete(DeleteBehavior.Restrict);

            modelBuilder.Entity<SiteMembership>()
                .HasIndex(m => new { m.SiteId, m.UserId })
                .IsUnique()
                .HasDatabaseName("IX_SiteMemberships_SiteId_UserId");

            // UserId on its own serves listing one user's sites.
            modelBuilder.Entity<SiteMembership>()
                .HasIndex(m => m.UserId)
                .HasDatabaseName("IX_SiteMemberships_UserId");

            modelBuilder.Entity<DeviceUserAssignment>()
                .HasOne(a => a.Device)
                .WithMany(d => d.UserAssignments)
                .HasForeignKey(a => a.DeviceId)
                .OnDelete(DeleteBehavior.Cascade);

            // Assignments cascade from their device and are Restrict toward the user. The unique
            // pair allows one assignment per device per user, and UserId is indexed alone for
            // per-user lookups.
            modelBuilder.Entity<DeviceUserAssignment>()
                .HasOne(a => a.User)
                .WithMany()
                .HasForeignKey(a => a.UserId)
                .OnDelete(DeleteBehavior.Restrict);

            modelBuilder.Entity<DeviceUserAssignment>()
                .HasIndex(a => new { a.DeviceId, a.UserId })
                .IsUnique()
                .HasDatabaseName("IX_DeviceUserAssignments_DeviceId_UserId");

            modelBuilder.Entity<DeviceUserAssignment>()
                .HasIndex(a => a.UserId)
                .HasDatabaseName("IX_DeviceUserAssignments_UserId");
            // -----------------------------
            // Organisation.PrimaryInstaller - self-referential FK configuration.
            // -----------------------------
            // Organisation.PrimaryInstallerOrgId references Organisation.Id. Restrict delete
            // prevents an installer from being deleted while it is still designated as primary.
            // -----------------------------

            modelBuilder.Entity<Organisation>()
                .HasOne(o => o.PrimaryInstaller)
                .WithMany()
                .HasForeignKey(o => o.PrimaryInstallerOrgId)
                .OnDelete(DeleteBehavior.Restrict);

            // -----------------------------
            // SignallingProfile: (Code, Version) unique composite index.
            // -----------------------------
            modelBuilder.Entity<SignallingProfile>()
                .HasIndex(p => new { p.Code, p.Version })
                .IsUnique()
                .HasDatabaseName("IX_SignallingProfiles_Code_Version");

            // -----------------------------
            // SupervisorDevice -> SignallingProfile FK configuration.
            // -----------------------------
            // No cascade delete: a SignallingProfile cannot be deleted while devices use it.
            // -----------------------------
            modelBuilder.Entity<SupervisorDevice>()
                .HasOne(d => d.SignallingProfile)
                .WithMany(p => p.Devices)
                .HasForeignKey(d => d.SignallingProfileId)
                .OnDelete(DeleteBehavior.Restrict);

            // -----------------------------
            // SupervisorDevicePath: (SupervisorDeviceId, Path) unique composite index.
            // Guarantees one configured path row per (device, uplink path name).
            // -----------------------------
            modelBuilder.Entity<SupervisorDevicePath>()
                .HasIndex(p => new { p.SupervisorDeviceId, p.Path })
                .IsUnique()
                .HasDatabaseName("IX_SupervisorDevicePaths_Device_Path");

            // -----------------------------
            // SupervisorPathState: (SupervisorDeviceId, Path, Fabric) unique composite index.
            // One row per (device, path, fabric).
            // -----------------------------
            modelBuilder.Entity<SupervisorPathState>()
                .HasIndex(s => new { s.SupervisorDeviceId, s.Path, s.Fabric })
                .IsUnique()
                .HasDatabaseName("IX_SupervisorPathStates_Device_Path_Fabric");

            // -----------------------------
            // SupervisorDevicePath -> SupervisorDevice FK configuration.
            // -----------------------------
            // Configured path rows are child records of a SupervisorDevice and are
            // deleted with it.
            // -----------------------------
            modelBuilder.Entity<SupervisorDevicePath>()
                .HasOne(p => p.SupervisorDevice)
                .WithMany(d => d.Paths)
                .HasForeignKey(p => p.SupervisorDeviceId)
                .OnDelete(DeleteBehavior.Cascade);

            // -----------------------------
            // SupervisorPathState -> SupervisorDevice FK configuration.
            // -----------------------------
            // Path state rows are child records of a SupervisorDevice and are
            // deleted with it.
            // -----------------------------
            modelBuilder.Entity<SupervisorPathState>()
                .HasOne(s => s.SupervisorDevice)
                .WithMany(d => d.PathStates)
                .HasForeignKey(s => s.SupervisorDeviceId)
                .OnDelete(DeleteBehavior.Cascade);

            // -----------------------------
            // SupervisorPathHistory: (SupervisorDeviceId, ReportedAtUtc) index.
            // Supports trend queries and time-range filtering per device.
            // -----------------------------
            modelBuilder.Entity<SupervisorPathHistory>()
                .HasIndex(h => new { h.SupervisorDeviceId, h.ReportedAtUtc })
                .HasDatabaseName("IX_SupervisorPathHistories_Device_ReportedAt");

            // -----------------------------
            // SupervisorPathHistory -> SupervisorDevice FK configuration.
            // -----------------------------
            // Deleting a device cascades to its path history.
            // -----------------------------
            modelBuilder.Entity<SupervisorPathHistory>()
                .HasOne(h => h.SupervisorDevice)
                .WithMany()
                .HasForeignKey(h => h.SupervisorDeviceId)
                .OnDelete(DeleteBehavior.Cascade);

            // -----------------------------
            // SignallingProfile quality-signal precision.
            // -----------------------------
            modelBuilder.Entity<SignallingProfile>()
                .Property(p => p.AvailabilityTargetPercent)
                .HasPrecision(5, 2);

            // Both availability percentages use precision 5, scale 2, holding up to 999.99, so a
            // target of 99.95 is stored exactly. Above, profile versions are unique by (Code,
            // Version), and device paths, path states and path history cascade with their device.
            // A profile in use by a device cannot be deleted.
            modelBuilder.Entity<SignallingProfile>()
                .Property(p => p.PerPathAvailabilityPercent)
                .HasPrecision(5, 2);

            // ========== IP RESERVATION SYSTEM ==========

            // IpAllocation.ParentAllocation -> IpAllocation (self-referential hierarchy - Restrict)
            modelBuilder.Entity<IpAllocation>()
                .HasOne(ip => ip.ParentAllocation)
                .WithMany(ip => ip.ChildAllocations)
                .HasForeignKey(ip => ip.ParentAllocationId)
                .OnDelete(DeleteBehavior.Restrict);

            // IpAllocation.Vrf -> Vrf (optional VRF route domain - Restrict)
            modelBuilder.Entity<IpAllocation>()
                .HasOne(ip => ip.Vrf)
                .WithMany()
                .HasForeignKey(ip => ip.VrfId)
                .OnDelete(DeleteBehavior.Restrict);

            // IpAllocation.Service -> Service (optional - SetNull)
            modelBuilder.Entity<IpAllocation>()
                .HasOne(ip => ip.Service)
                .WithMany(s => s.IpAllocations)
                .HasForeignKey(ip => ip.ServiceId)
                .OnDelete(DeleteBehavior.SetNull);

            // IpAllocation.NetworkDevice -> NetworkDevice (optional - SetNull)
            modelBuilder.Entity<IpAllocation>()
                .HasOne(ip => ip.NetworkDevice)
                .WithMany()
                .HasForeignKey(ip => ip.NetworkDeviceId)
                .OnDelete(DeleteBehavior.SetNull);

            // IpAllocation.Sim -> Sim (optional - SetNull)
            modelBuilder.Entity<IpAllocation>()
                .HasOne(ip => ip.Sim)
                .WithMany(s => s.IpAllocations)
                .HasForeignKey(ip => ip.SimId)
                .OnDelete(DeleteBehavior.SetNull);

            // Indexes for IP allocation queries
            modelBuilder.Entity<IpAllocation>()
                .HasIndex(ip => new { ip.NetworkAddress, ip.PrefixLength, ip.VrfId })
                .HasDatabaseName("IX_IpAllocation_CIDR_VRF");

            // The IP allocation links above run after the Restrict loop, so the SetNull ones
            // stand: deleting a service, network device or SIM clears the allocation's link and
            // keeps the allocation. The parent link is Restrict, so a block with child allocations
            // cannot be deleted. The CIDR index leads with network address, prefix length and VRF.
            modelBuilder.Entity<IpAllocation>()
                .HasIndex(ip => ip.ServiceId)
                .HasDatabaseName("IX_IpAllocation_ServiceId");

            modelBuilder.Entity<IpAllocation>()
                .HasIndex(ip => ip.ParentAllocationId)
                .HasDatabaseName("IX_IpAllocation_ParentAllocationId");

            modelBuilder.Entity<IpAllocation>()
                .HasIndex(ip => ip.SimId)
                .HasDatabaseName("IX_IpAllocation_SimId");

            // A MAC address identifies one hardware phone. On phone lines, a calling point can
            // appear on only one line across all phones, and each line number appears once per
            // phone.
            modelBuilder.Entity<HardwarePhone>()
                .HasIndex(p => p.MacAddress)
                .IsUnique()
                .HasDatabaseName("IX_HardwarePhones_MacAddress_Unique");

            modelBuilder.Entity<HardwarePhoneLine>()
                .HasIndex(pl => pl.CallingPointId)
                .IsUnique()
                .HasDatabaseName("IX_HardwarePhoneLines_CallingPointId_Unique");

            modelBuilder.Entity<HardwarePhoneLine>()
                .HasIndex(pl => new { pl.HardwarePhoneId, pl.LineNumber })
                .IsUnique()
                .HasDatabaseName("IX_HardwarePhoneLines_HardwarePhoneId_LineNumber_Unique");

            // A calling point on a phone line cannot be deleted, while deleting a phone removes
            // its lines.
            modelBuilder.Entity<HardwarePhoneLine>()
                .HasOne(pl => pl.CallingPoint)
                .WithMany()
                .HasForeignKey(pl => pl.CallingPointId)
                .OnDelete(DeleteBehavior.Restrict);

            modelBuilder.Entity<HardwarePhoneLine>()
                .HasOne(pl => pl.HardwarePhone)
                .WithMany(p => p.PhoneLines)
                .HasForeignKey(pl => pl.HardwarePhoneId)
                .OnDelete(DeleteBehavior.Cascade);

            // The phone model is optional; a model in use cannot be deleted.
            modelBuilder.Entity<HardwarePhone>()
                .HasOne(p => p.PhoneModel)
                .WithMany(pm => pm.HardwarePhones)
                .HasForeignKey(p => p.PhoneModelId)
                .IsRequired(false)
                .OnDelete(DeleteBehavior.Restrict);

            // Discovered devices are unique by MAC address. Deleting the adopted phone clears
            // AdoptedHardwarePhoneId and keeps the discovered device.
            modelBuilder.Entity<DiscoveredDevice>()
                .HasIndex(d => d.MacAddress)
                .IsUnique()
                .HasDatabaseName("IX_DiscoveredDevices_MacAddress_Unique");

            modelBuilder.Entity<DiscoveredDevice>()
                .HasOne(d => d.AdoptedHardwarePhone)
                .WithMany()
                .HasForeignKey(d => d.AdoptedHardwarePhoneId)
                .IsRequired(false)
                .OnDelete(DeleteBehavior.SetNull);

            // Registers the ACS server role subtype, which is also listed in the ServerRole
            // discriminator above.
            modelBuilder.Entity<AcsServerRole>();

            // ACS - AcsManufacturer
            modelBuilder.Entity<AcsManufacturer>(entity =>
            {
                // OUI is unique, so an OUI resolves to one manufacturer.
                entity.HasIndex(e => e.Oui)
                    .IsUnique()
                    .HasDatabaseName("IX_AcsManufacturer_Oui");
            });

            // Registered with conventions only, as are the device profile and parameter mapping
            // types below.
            modelBuilder.Entity<AcsManufacturerOui>();

            modelBuilder.Entity<AcsDeviceProfile>();

            modelBuilder.Entity<AcsParameterMapping>();

            // ACS - AcsDevice relationships and identifier indexes
            modelBuilder.Entity<AcsDevice>(entity =>
            {
                // An ACS device's organisation, manufacturer and profile are Restrict. The CPE
                // router link is one-to-one, keyed on the device side and SetNull, so deleting the
                // router clears CpeRouterId. Serial number and MAC address are indexed but not
                // unique here.
                entity.HasOne(e => e.Organisation)
                    .WithMany()
                    .HasForeignKey(e => e.OrganisationId)
                    .OnDelete(DeleteBehavior.Restrict);

                entity.HasOne(e => e.Manufacturer)
                    .WithMany()
                    .HasForeignKey(e => e.ManufacturerId)
                    .OnDelete(DeleteBehavior.Restrict);

                entity.HasOne(e => e.Profile)
                    .WithMany()
                    .HasForeignKey(e => e.ProfileId)
                    .OnDelete(DeleteBehavior.Restrict);

                entity.HasOne(e => e.CpeRouter)
                    .WithOne(r => r.AcsDevice)
                    .HasForeignKey<AcsDevice>(e => e.CpeRouterId)
                    .OnDelete(DeleteBehavior.SetNull);

                entity.HasIndex(e => e.SerialNumber)
                    .HasDatabaseName("IX_AcsDevice_SerialNumber");

                entity.HasIndex(e => e.MacAddress)
                    .HasDatabaseName("IX_AcsDevice_MacAddress");
            });

            // ACS - AcsConfigTemplate
            modelBuilder.Entity<AcsConfigTemplate>(entity =>
            {
                // A profile in use by a config template cannot be deleted.
                entity.HasOne(e => e.Profile)
                    .WithMany()
                    .HasForeignKey(e => e.ProfileId)
                    .OnDelete(DeleteBehavior.Restrict);
            });

            modelBuilder.Entity<AcsConfigTemplateEntry>(entity =>
            {
                // Entries cascade with their template. Deleting a parameter mapping clears
                // ParameterMappingId on entries that used it.
                entity.HasOne(e => e.ConfigTemplate)
                    .WithMany(t => t.Entries)
                    .HasForeignKey(e => e.ConfigTemplateId)
                    .OnDelete(DeleteBehavior.Cascade);

                entity.HasOne(e => e.ParameterMapping)
                    .WithMany()
                    .HasForeignKey(e => e.ParameterMappingId)
                    .OnDelete(DeleteBehavior.SetNull);
            });

            modelBuilder.Entity<AcsDeviceConfigOverride>(entity =>
            {
                // Per-device overrides are deleted with their ACS device.
                entity.HasOne(e => e.AcsDevice)
                    .WithMany()
                    .HasForeignKey(e => e.AcsDeviceId)
                    .OnDelete(DeleteBehavior.Cascade);
            });

            // ACS - AcsVoicePort: conventions only.
            modelBuilder.Entity<AcsVoicePort>();

            // ACS - AcsFirmware
            modelBuilder.Entity<AcsFirmware>(entity =>
            {
                // Firmware lookups by manufacturer and model, plus a wider index that adds the
                // software version bounds for range checks.
                entity.HasIndex(e => new { e.Manufacturer, e.Model, e.MinSoftwareVersion, e.MaxSoftwareVersion })
                    .HasDatabaseName("IX_AcsFirmware_VendorModelMinMax");
                entity.HasIndex(e => new { e.Manufacturer, e.Model })
                    .HasDatabaseName("IX_AcsFirmware_VendorModel");
            });

            // ACS - AcsActionLog relationships
            modelBuilder.Entity<AcsActionLog>(entity =>
            {
                // Action logs are deleted with their device but survive deletion of a firmware,
                // whose id is cleared to null.
                entity.HasOne(e => e.AcsDevice)
                    .WithMany()
                    .HasForeignKey(e => e.AcsDeviceId)
                    .OnDelete(DeleteBehavior.Cascade);

                entity.HasOne(e => e.Firmware)
                    .WithMany()
                    .HasForeignKey(e => e.FirmwareId)
                    .OnDelete(DeleteBehavior.SetNull);
            });

            // RADIUS
            modelBuilder.Entity<RadiusServerRole>(entity =>
            {
                // Deleting a response profile clears it from RADIUS server roles and clients
                // instead of blocking the delete.
                entity.HasOne(e => e.ResponseProfile)
                      .WithMany()
                      .HasForeignKey(e => e.ResponseProfileId)
                      .OnDelete(DeleteBehavior.SetNull);
            });

            modelBuilder.Entity<RadiusClient>(entity =>
            {
                entity.HasOne(e => e.ResponseProfile)
                      .WithMany()
                      .HasForeignKey(e => e.ResponseProfileId)
                      .OnDelete(DeleteBehavior.SetNull);
            });

            // Registers the response profile type with conventions only.
            modelBuilder.Entity<RadiusResponseProfile>(entity =>
            {
            });
        }
    }
}
