using DataModels.EntityModels.Commercial;
using DataModels.EntityModels.Platform;
using DataModels.EntityModels.Retail;
using Microsoft.AspNetCore.Identity;
using Microsoft.AspNetCore.Identity.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore;

namespace DataModels.DbContext;

public partial class SqlDbContext : IdentityDbContext<IdentityUser>
{
    protected override void OnModelCreating(ModelBuilder modelBuilder)
    {
        // Must run first: IdentityDbContext configures the Identity tables and keys here, and
        // skipping it leaves the Identity entities without keys.
        base.OnModelCreating(modelBuilder);

        // Runs after base so that the Identity tables are configured first. The explicit calls
        // below run after the assembly scan, so where both set the same thing, these calls win.
        modelBuilder.ApplyConfigurationsFromAssembly(this.GetType().Assembly);

        // ── Retail refresh-token indexes ──────────────────────────────────────────
        modelBuilder.Entity<RetailRefreshToken>(b =>
        {
            // Unique token value; a duplicate insert fails at the database rather than producing
            // two rows that match one lookup.
            b.HasIndex(x => x.Token).IsUnique();
            // Composite index for "live tokens of a customer" queries. The leading column is
            // RetailCustomerId, so filters that omit the customer cannot seek on it.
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

            // ServiceId has no uniqueness here, so several subscriptions may point at one service.
            b.HasIndex(x => x.ServiceId);
            b.HasIndex(x => x.Status);
            // Covers customer-plus-status lookups. The single RetailCustomerId index implied by
            // the FK is overlapped by this one's leading column.
            b.HasIndex(x => new { x.RetailCustomerId, x.Status });
        });

        // ── Retail voucher indexes ────────────────────────────────────────────────
        modelBuilder.Entity<RetailVoucher>(b =>
        {
            // Voucher codes are unique per brand only; the same code may exist under two brands.
            b.HasIndex(x => new { x.RetailBrandId, x.Code }).IsUnique();

            // Restrict: a brand cannot be deleted while vouchers reference it; the vouchers must
            // be removed or moved first.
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

            // Plain indexes for per-voucher and per-customer usage counts; nothing here stops one
            // voucher being used twice by the same customer.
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

        // ── Commercial: PriceBook and CallRateCard — table column mapping
        modelBuilder.Entity<PriceBook>().ToTable(t =>
        {
            // Same column pinning for PriceBook; a rename here changes the physical column and
            // needs a migration.
            t.Property<Guid>(pb => pb.OrganisationId).HasColumnName("OrganisationId");
            t.Property<bool>(pb => pb.IsActive).HasColumnName("IsActive");
        });

        // Mapping CallRateCard to its table by name pins OrganisationId and IsActive to those
        // exact column names, overriding any naming a convention or an applied configuration might
        // produce.
        modelBuilder.Entity<CallRateCard>().ToTable(t =>
        {
            t.Property<Guid>(c => c.OrganisationId).HasColumnName("OrganisationId");
            t.Property<bool>(c => c.IsActive).HasColumnName("IsActive");
        });

        // ── Commercial: Addon hierarchy — TPH with addon-type discriminator
        modelBuilder.Entity<Addon>(entity =>
        {
            // Subtypes share this key and table under TPH; subtype-only properties become nullable
            // columns in the same table.
            entity.HasKey(e => e.Id);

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

            // Filtered to live rows (IsDeleted = 0), so queries for deleted addons get no help
            // from this index.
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
            // Under TPH this column exists on every Addon row and is null for non-IP addons.
            entity.Property(e => e.IpAllocationType)
                .HasMaxLength(50);
        });

        // HardwareAddon-specific config
        modelBuilder.Entity<HardwareAddon>(entity =>
        {
            // Shared-table columns, so these lengths apply even though only HardwareAddon rows
            // fill them.
            entity.Property(e => e.Manufacturer)
                .HasMaxLength(100);

            entity.Property(e => e.ModelNumber)
                .HasMaxLength(100);
        });

        // ManagedRouterAddon-specific config
        modelBuilder.Entity<ManagedRouterAddon>(entity =>
        {
            // Null on every Addon row that is not a ManagedRouterAddon.
            entity.Property(e => e.DefaultFirmwareVersion)
                .HasMaxLength(50);
        });

        // AddonAvailability — unique constraint on (AddonId, ServiceProductTypeId)
        modelBuilder.Entity<AddonAvailability>(entity =>
        {
            // Cascade from both sides: deleting an Addon or a ServiceProductType removes its
            // availability rows.
            entity.HasKey(e => e.Id);

            entity.HasOne(aa => aa.Addon)
                .WithMany(a => a.AddonAvailabilities)
                .HasForeignKey(aa => aa.AddonId)
                .OnDelete(DeleteBehavior.Cascade);

            entity.HasOne(aa => aa.ServiceProductType)
                .WithMany(spt => spt.AddonAvailabilities)
                .HasForeignKey(aa => aa.ServiceProductTypeId)
                .OnDelete(DeleteBehavior.Cascade);

            // One availability row per addon and product type; inserting a duplicate pair fails.
            entity.HasIndex(aa => new { aa.AddonId, aa.ServiceProductTypeId })
                .IsUnique();
        });

        // AddonGroup
        modelBuilder.Entity<AddonGroup>(entity =>
        {
            // NoSelectionLabel is required, so every group carries a label for the "none chosen"
            // option.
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
            // Unlike AddonAvailability, the pair index below is not unique, so one group can have
            // several rows for the same product type, e.g. differing by OrderTypesJson.
            entity.HasKey(e => e.Id);

            entity.HasOne(aga => aga.AddonGroup)
                .WithMany(ag => ag.GroupAvailabilities)
                .HasForeignKey(aga => aga.AddonGroupId)
                .OnDelete(DeleteBehavior.Cascade);

            entity.HasOne(aga => aga.ServiceProductType)
                .WithMany()
                .HasForeignKey(aga => aga.ServiceProductTypeId)
                .OnDelete(DeleteBehavior.Cascade);

            // Stored as a string capped at 500 chars; the JSON is not validated by the database.
            entity.Property(e => e.OrderTypesJson)
                .HasMaxLength(500);

            // Non-unique, so it speeds lookups but does not prevent duplicate pairs.
            entity.HasIndex(e => new { e.AddonGroupId, e.ServiceProductTypeId });
        });

        // ── Platform: ServiceAddon hierarchy (TPH) + indexes ──────────────────────
        modelBuilder.Entity<ServiceAddon>(entity =>
        {
            // Snapshots are taken from the addon at attach time, so later price changes on Addon
            // do not alter them.
            entity.HasKey(e => e.Id);

            // decimal(18,2) rounds to two places on save, e.g. 9.999 is stored as 10.00.
            entity.Property(e => e.RecurringChargeSnapshot)
                .HasColumnType("decimal(18,2)");

            entity.Property(e => e.SetupFeeSnapshot)
                .HasColumnType("decimal(18,2)");

            // nvarchar(max) has no length limit but cannot be a key column in a normal index.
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
            // 45 chars fits the longest IPv6 text form, e.g. an IPv4-mapped address with full
            // groups.
            entity.Property(e => e.IpAddress)
                .HasMaxLength(45);

            entity.Property(e => e.SubnetMask)
                .HasMaxLength(20);

            // Same 45-char width as IpAddress so either address family fits.
            entity.Property(e => e.Gateway)
                .HasMaxLength(45);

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
            entity.Property(e => e.SerialNumber)
                .HasMaxLength(100);

            // 17 chars is six hex pairs with five separators, e.g. "AA:BB:CC:DD:EE:FF";
            // unseparated or longer forms must fit that width.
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
            entity.Property(e => e.AcsUrl)
                .HasMaxLength(500);

            entity.Property(e => e.AcsUsername)
                .HasMaxLength(100);

            // Stores the hash only; the 500 limit leaves room for encoded hash formats with salt
            // and parameters.
            entity.Property(e => e.AcsPasswordHash)
                .HasMaxLength(500);

            entity.Property(e => e.ConfigurationJson)
                .HasColumnType("nvarchar(max)");

            entity.Property(e => e.LanSubnet)
                .HasMaxLength(50);

            // 45 chars, matching the IPv6-capable width used for IpAddress.
            entity.Property(e => e.WanIpAddress)
                .HasMaxLength(45);
        });
    }
}
