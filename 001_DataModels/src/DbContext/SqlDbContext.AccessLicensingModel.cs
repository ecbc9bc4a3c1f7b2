/*
 * Configures the Entity Framework Core relational model for pricing, access restrictions,
 * broadband coverage, audio playout, number porting, function app hosting and network appliance
 * licensing, on top of the ASP.NET Core Identity schema. OnModelCreating runs once when the model
 * is built and applies each entity's relationships, delete behaviours, indexes, length limits,
 * defaults and SQL check constraints in turn. Delete behaviours are chosen so that dependents
 * either cascade with their parent or block its deletion. Callers must then remove blocking rows
 * first.
 */
using DataModels.EntityModels.Commercial;
using DataModels.EntityModels.Integrations;
using DataModels.EntityModels.Monitoring;
using DataModels.EntityModels.NetworkAppliances;
using DataModels.EntityModels.Physical;
using DataModels.EntityModels.Platform;
using DataModels.EntityModels.Telephony;
using Microsoft.AspNetCore.Identity;
using Microsoft.AspNetCore.Identity.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore;


namespace DataModels.DbContext
{
    /// <summary>
    /// Relational database context (e.g., SQL Server) for managing identity, core entities and persistence.
    /// </summary>
    public partial class SqlDbContext(DbContextOptions options) : IdentityDbContext<IdentityUser>(options)
    {
        protected override void OnModelCreating(ModelBuilder builder)
        {
            // The base call maps the Identity tables. It runs first so that the entity
            // configuration below is layered on top of it.
            base.OnModelCreating(builder);

            // A price book entry prices exactly one kind of item and may be limited to a set of
            // organisations.
            builder.Entity<PriceBookEntry>(entity =>
            {
                // NoAction means an addon that still has price book entries cannot be deleted
                // until those entries are removed or repointed.
                entity.HasOne(pbe => pbe.Addon)
                    .WithMany(a => a.PriceBookEntries)
                    .HasForeignKey(pbe => pbe.AddonId)
                    .OnDelete(DeleteBehavior.NoAction);

                // Deleting a price book entry also deletes its organisation restriction rows.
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

            // Each row links one price book entry to one organisation allowed to use it.
            builder.Entity<PriceBookEntryOrganisationRestriction>(entity =>
            {
                // Restrict blocks deleting an organisation while any price book restriction still
                // names it.
                entity.HasOne(r => r.Organisation)
                    .WithMany(o => o.PriceBookEntryRestrictions)
                    .HasForeignKey(r => r.OrganisationId)
                    .OnDelete(DeleteBehavior.Restrict);

                // Listing the same organisation twice for one entry violates this index. For
                // example, a second (entry 4, organisation 9) row fails on insert.
                entity.HasIndex(r => new { r.PriceBookEntryId, r.OrganisationId })
                    .IsUnique()
                    .HasDatabaseName("IX_PriceBookEntryOrgRestrictions_EntryId_OrganisationId");
            });

            //FK for SupplementaryBroadbandCoverage, without a navigation property on coverage side (to satisfy the organisation delete cascade),
            //and with a unique index on the cache key (CarrierCode + Uprn).
            builder.Entity<SupplementaryBroadbandCoverage>(entity =>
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



            // A playout item is either system-wide or scoped to a phone system and/or a single
            // line.
            builder.Entity<AudioPlayoutItem>(entity =>
            {
                // With System = 1 both scope ids must be null. With System = 0 at least one must
                // be set, and both may be. A row with System = 0 and neither id set is rejected.
                entity.ToTable(t => t.HasCheckConstraint(
                    "CK_AudioPlayoutItem_Scope",
                    "([System] = 1 AND [PhoneSystemId] IS NULL AND [SingleLineId] IS NULL) OR " +
                    "([System] = 0 AND ([PhoneSystemId] IS NOT NULL OR [SingleLineId] IS NOT NULL))"));
            });

            // A restriction belongs to one organisation, limits one role, and may point at a
            // second, target organisation.
            builder.Entity<OrganisationAccessRestriction>(entity =>
            {
                // Deleting the owning organisation removes its restrictions. This is the only
                // cascading organisation link on this entity.
                entity.HasOne(r => r.Organisation)
                    .WithMany()
                    .HasForeignKey(r => r.OrganisationId)
                    .OnDelete(DeleteBehavior.Cascade);

                // A role cannot be deleted while a restriction still refers to it.
                entity.HasOne(r => r.RestrictedRole)
                    .WithMany()
                    .HasForeignKey(r => r.RestrictedRoleId)
                    .OnDelete(DeleteBehavior.Restrict);

                // Restrict here keeps a second cascade path from reaching this table. An
                // organisation that is the target of a restriction cannot be deleted until that
                // restriction is gone.
                entity.HasOne(r => r.TargetOrganisation)
                    .WithMany()
                    .HasForeignKey(r => r.TargetOrganisationId)
                    .OnDelete(DeleteBehavior.Restrict);

                // The column is limited to 500 characters, and the database rejects longer reasons
                // on save.
                entity.Property(r => r.Reason)
                    .HasMaxLength(500);

                // This index is not unique, so an organisation may hold several restrictions of
                // the same type. Queries filtering by organisation alone can also use it.
                entity.HasIndex(r => new { r.OrganisationId, r.RestrictionType })
                    .HasDatabaseName("IX_AccessRestrictions_OrgId_Type");

                entity.HasIndex(r => r.RestrictedRoleId)
                    .HasDatabaseName("IX_AccessRestrictions_RoleId");

                entity.HasIndex(r => r.TargetOrganisationId)
                    .HasDatabaseName("IX_AccessRestrictions_TargetOrgId");
            });

           // Each log row records one cleanup action taken for one restriction.
           builder. Entity<OrganisationAccessRestrictionCleanupLog>(entity =>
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

                // Access profiles and roles referenced by a log entry cannot be deleted while the
                // entry exists.
                entity.HasOne(log => log.AccessProfile)
                    .WithMany()
                    .HasForeignKey(log => log.AccessProfileId)
                    .OnDelete(DeleteBehavior.Restrict);

                entity.HasOne(log => log.RemovedRole)
                    .WithMany()
                    .HasForeignKey(log => log.RemovedRoleId)
                    .OnDelete(DeleteBehavior.Restrict);

                // Descriptions longer than 1000 characters are rejected by the database on save.
                entity.Property(log => log.ActionDescription)
                    .HasMaxLength(1000);

                // The index serves lookups of all log entries for one restriction.
                entity.HasIndex(log => log.RestrictionId)
                    .HasDatabaseName("IX_CleanupLogs_RestrictionId");
            });

            // All three port order indexes are non-unique, so repeated carrier order ids or
            // billing numbers are allowed.
            builder.Entity<PortOrder>(entity =>
            {
                entity.HasIndex(p => p.CarrierOrderId)
                    .HasDatabaseName("IX_PortOrders_CarrierOrderId");

                entity.HasIndex(p => p.MainBillingNo)
                    .HasDatabaseName("IX_PortOrders_MainBillingNo");

                // Organisation leads this index, so it also serves organisation-only filters as
                // well as organisation-plus-status filters.
                entity.HasIndex(p => new { p.OrganisationId, p.Status })
                    .HasDatabaseName("IX_PortOrders_OrganisationId_Status");

                // A carrier cannot be deleted while port orders reference it.
                entity.HasOne(p => p.Carrier)
                    .WithMany()
                    .HasForeignKey(p => p.CarrierId)
                    .OnDelete(DeleteBehavior.Restrict);

                // The organisation link is optional, so a port order may have no organisation.
                // When set, it blocks deleting that organisation.
                entity.HasOne(p => p.Organisation)
                    .WithMany()
                    .HasForeignKey(p => p.OrganisationId)
                    .IsRequired(false)
                    .OnDelete(DeleteBehavior.Restrict);
            });

            // This configures the connection settings a function app server role uses to reach its
            // orchestrator API.
            builder.Entity<FunctionsAppServerRole>(entity =>
            {
                // The URL column is capped at 500 characters.
                entity.Property(e => e.OrchestratorApiUrl)
                    .HasMaxLength(500);

                // On insert EF Core always sends UseHttps, so false is stored. For IsActive below,
                // EF Core treats false as unset and omits the value, so the column default of true applies.
                entity.Property(e => e.UseHttps)
                    .HasDefaultValue(true)
                    .ValueGeneratedNever();

                // EF Core treats 0 as unset for this default. An entity inserted with ApiPort = 0
                // is stored as 5000, while any non-zero port is stored as given.
                entity.Property(e => e.ApiPort)
                    .HasDefaultValue(5000);
            });

            // The key is configured explicitly on Id.
            builder.Entity<FunctionApp>(entity =>
            {
                entity.HasKey(e => e.Id);

                // The name index is not unique, so two function apps may share a name.
                entity.HasIndex(e => e.Name)
                    .HasDatabaseName("IX_FunctionApps_Name");

                // A function app saved as new with IsActive = false is stored as true. Only a
                // later update writes false.
                entity.Property(e => e.IsActive)
                    .HasDefaultValue(true);
            });

            // Each row links one function app to one server it runs on.
            builder.Entity<FunctionAppServer>(entity =>
            {
                entity.HasKey(e => e.Id);

                entity.HasIndex(e => e.FunctionAppId)
                    .HasDatabaseName("IX_FunctionAppServers_FunctionAppId");

                entity.HasIndex(e => e.ServerId)
                    .HasDatabaseName("IX_FunctionAppServers_ServerId");

                // The unique pair prevents the same app being linked to the same server twice.
                entity.HasIndex(e => new { e.FunctionAppId, e.ServerId })
                    .IsUnique()
                    .HasDatabaseName("IX_FunctionAppServers_FunctionAppId_ServerId");

                // Deleting either the function app or the server removes the link rows.
                entity.HasOne(e => e.FunctionApp)
                    .WithMany(fa => fa.FunctionAppServers)
                    .HasForeignKey(e => e.FunctionAppId)
                    .OnDelete(DeleteBehavior.Cascade);

                entity.HasOne(e => e.Server)
                    .WithMany()
                    .HasForeignKey(e => e.ServerId)
                    .OnDelete(DeleteBehavior.Cascade);
            });

            // An instance is one activation of a network appliance licence.
            builder.Entity<NetworkApplianceInstance>(entity =>
            {
                // Licence -> Instances (Restrict: delete an instance explicitly, which also clears its collected IPs/fingerprints)
                entity.HasOne(i => i.NetworkApplianceLicence)
                    .WithMany(l => l.Instances)
                    .HasForeignKey(i => i.NetworkApplianceLicenceId)
                    .OnDelete(DeleteBehavior.Restrict);

                // Licence leads this index, so it serves listing a licence's instances, optionally
                // filtered by status.
                entity.HasIndex(i => new { i.NetworkApplianceLicenceId, i.Status })
                    .HasDatabaseName("IX_NetworkApplianceInstances_Licence_Status");

                // These indexes are non-unique, so they speed lookups by current fingerprint or
                // client certificate thumbprint without forbidding duplicates.
                entity.HasIndex(i => i.FingerprintCurrent)
                    .HasDatabaseName("IX_NetworkApplianceInstances_FingerprintCurrent");

                entity.HasIndex(i => i.ClientCertThumbprint)
                    .HasDatabaseName("IX_NetworkApplianceInstances_ClientCertThumbprint");
            });

            // Fingerprint change rows form the history of one instance's fingerprint.
            builder.Entity<NetworkApplianceFingerprintChange>(entity =>
            {
                // Instance -> FingerprintChanges (Cascade: keep these with their instance)
                entity.HasOne(f => f.NetworkApplianceInstance)
                    .WithMany(i => i.FingerprintChanges)
                    .HasForeignKey(f => f.NetworkApplianceInstanceId)
                    .OnDelete(DeleteBehavior.Cascade);

                // Ordering by change time within an instance lets its history be read in sequence
                // from this index.
                entity.HasIndex(f => new { f.NetworkApplianceInstanceId, f.ChangedAtUtc })
                    .HasDatabaseName("IX_NetworkApplianceFingerprintChanges_Instance_ChangedAt");
            });

            // Activation tokens are issued under a licence and may record the instance that
            // consumed them.
            builder.Entity<NetworkApplianceActivationToken>(entity =>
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

                // Only the token hash is indexed. An insert whose hash already exists fails.
                entity.HasIndex(t => t.TokenHash)
                    .IsUnique()
                    .HasDatabaseName("IX_NetworkApplianceActivationTokens_TokenHash");
            });

            // Each issuance records a lease handed out under a licence, optionally for a specific
            // instance.
            builder.Entity<NetworkApplianceLeaseIssuance>(entity =>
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

                // This index reads an instance's issuances in time order.
                entity.HasIndex(r => new { r.NetworkApplianceInstanceId, r.IssuedAtUtc })
                    .HasDatabaseName("IX_NetworkApplianceLeaseIssuances_Instance_IssuedAt");

                // Distinct counters enforced per LIVE instance; ActivationLease rows share the same filtered index but should never seed counters.
                entity.HasIndex(r => new { r.NetworkApplianceInstanceId, r.Counter })
                    .IsUnique()
                    .HasDatabaseName("IX_NetworkApplianceLeaseIssuances_Instance_Counter")
                    .HasFilter("[NetworkApplianceInstanceId] IS NOT NULL");

                // Licence-level issuance queries ordered by time, including those for rows without
                // an instance, use this index.
                entity.HasIndex(r => new { r.NetworkApplianceLicenceId, r.IssuedAtUtc })
                    .HasDatabaseName("IX_NetworkApplianceLeaseIssuances_Licence_IssuedAt");
            });
        }
    }
}
