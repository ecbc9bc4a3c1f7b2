/*
 * Maps the support desk, resource sharing, carrier rate and call bundle entities onto the database
 * through the EF Core fluent API. Each static helper adds keys, column limits, relationships and
 * indexes to the ModelBuilder it is given and keeps no state of its own. Rows that belong to a
 * parent, such as rate entries, allowances and tag rows, use cascade delete. Rows that point at
 * shared records, such as carriers and destination groups, use restrict delete, so the database
 * refuses to delete the shared record while anything still references it.
 */
using DataModels.ApiModels.Auth;
using DataModels.EntityModels;
using DataModels.EntityModels.Commercial;
using DataModels.EntityModels.Platform;
using DataModels.EntityModels.Platform.CallingPoints;
using DataModels.EntityModels.Support;
using Microsoft.AspNetCore.Identity;
using Microsoft.AspNetCore.Identity.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore;

namespace DataModels.DbContext
{
    public partial class SqlDbContext : IdentityDbContext<IdentityUser>
    {
        #region Support Desk

        /// <summary>
        /// Configures the support desk canned responses and tagged ticket users.
        /// </summary>
        /// <param name="modelBuilder">The model builder to configure.</param>
        private static void ConfigureSupportDeskEntities(ModelBuilder modelBuilder)
        {
            // CannedResponses
            modelBuilder.Entity<CannedResponse>(entity =>
            {
                entity.HasKey(c => c.Id);
                // Required with a 200-character limit gives a non-null, length-limited column on
                // SQL Server. Body has no limit, so it maps to an unbounded text column.
                entity.Property(c => c.Title).IsRequired().HasMaxLength(200);
                entity.Property(c => c.Body).IsRequired();
                // The 500-character limit is enforced by the column, not in memory, so a longer
                // value fails only when SaveChanges runs.
                entity.Property(c => c.Tags).HasMaxLength(500);
                // EF would index this foreign key anyway; the explicit name keeps the index name
                // stable in migrations.
                entity.HasIndex(c => c.OrganisationId).HasDatabaseName("IX_CannedResponses_OrganisationId");
                // WithMany() with no argument means Organisation has no collection of canned
                // responses. Deleting an organisation deletes its canned responses.
                entity.HasOne(c => c.Organisation).WithMany().HasForeignKey(c => c.OrganisationId).OnDelete(DeleteBehavior.Cascade);
            });

            // TicketTaggedUsers
            modelBuilder.Entity<TicketTaggedUser>(entity =>
            {
                entity.HasKey(t => t.Id);
                // 450 matches the default key length of ASP.NET Core Identity user ids, so these
                // columns can hold any IdentityUser Id.
                entity.Property(t => t.UserId).IsRequired().HasMaxLength(450);
                entity.Property(t => t.TaggedByUserId).IsRequired().HasMaxLength(450);
                // A user can be tagged on a ticket only once. A second row with the same TicketId
                // and UserId fails at SaveChanges with a DbUpdateException.
                entity.HasIndex(t => new { t.TicketId, t.UserId }).IsUnique().HasDatabaseName("IX_TicketTaggedUsers_TicketId_UserId");
                // This index is not unique. It serves queries that filter a ticket's tags by
                // organisation.
                entity.HasIndex(t => new { t.TicketId, t.OrganisationId }).HasDatabaseName("IX_TicketTaggedUsers_TicketId_OrgId");
                // Deleting a ticket removes its tag rows, so no tag row can outlive its ticket.
                entity.HasOne(t => t.Ticket).WithMany(ticket => ticket.TaggedUsers).HasForeignKey(t => t.TicketId).OnDelete(DeleteBehavior.Cascade);
            });
        }

        #endregion

        #region Resource System

        /// <summary>
        /// Configures Resource and ResourcePropagation entity mappings for the resource propagation system.
        /// </summary>
        /// <param name="modelBuilder">The model builder to configure.</param>
        private static void ConfigureResourceSystem(ModelBuilder modelBuilder)
        {
            // Resource entity configuration
            modelBuilder.Entity<Resource>(entity =>
            {
                // Resource → OwnerOrganisation
                entity.HasOne<Organisation>(r => r.OwnerOrganisation)
                    .WithMany()
                    .HasForeignKey(r => r.OwnerOrganisationId)
                    .OnDelete(DeleteBehavior.Restrict);
            });

            // ResourcePropagation entity configuration
            modelBuilder.Entity<ResourcePropagation>(entity =>
            {
                // Resource → ResourcePropagations (cascade delete)
                entity.HasOne<Resource>(rp => rp.Resource)
                    .WithMany(r => r.Propagations)
                    .HasForeignKey(rp => rp.ResourceId)
                    .OnDelete(DeleteBehavior.Cascade);

                // ResourcePropagation → GrantingOrganisation
                entity.HasOne<Organisation>(rp => rp.GrantingOrganisation)
                    .WithMany()
                    .HasForeignKey(rp => rp.GrantingOrganisationId)
                    .OnDelete(DeleteBehavior.Restrict);

                // Unique index on (ResourceId, GrantingOrganisationId)
                entity.HasIndex(rp => new { rp.ResourceId, rp.GrantingOrganisationId })
                    .IsUnique()
                    .HasDatabaseName("IX_ResourcePropagations_ResourceId_GrantingOrganisationId");
            });
        }

        #endregion

        #region Carrier Rate Sheets

        /// <summary>
        /// Configures the CarrierRateSheet entity (one sheet per carrier upload).
        /// </summary>
        /// <param name="modelBuilder">The model builder to configure.</param>
        private static void ConfigureCarrierRateSheet(ModelBuilder modelBuilder)
        {
            modelBuilder.Entity<CarrierRateSheet>(entity =>
            {
                entity.HasKey(e => e.Id);
                entity.ToTable("CarrierRateSheets");
                // Restrict means a carrier that still has rate sheets cannot be deleted until
                // those sheets are removed.
                entity.HasOne(e => e.Carrier).WithMany().HasForeignKey(e => e.CarrierId).OnDelete(DeleteBehavior.Restrict);
                // This index supports finding a carrier's active sheet. It is not unique, so the
                // schema allows more than one active sheet per carrier.
                entity.HasIndex(e => new { e.CarrierId, e.IsActive })
                    .HasDatabaseName("IX_CarrierRateSheets_CarrierId_IsActive");
            });
        }

        /// <summary>
        /// Configures the CarrierRateEntry entity (one row per carrier prefix in a rate sheet).
        /// </summary>
        /// <param name="modelBuilder">The model builder to configure.</param>
        private static void ConfigureCarrierRateEntry(ModelBuilder modelBuilder)
        {
            modelBuilder.Entity<CarrierRateEntry>(entity =>
            {
                entity.HasKey(e => e.Id);
                entity.ToTable("CarrierRateEntries");
                // Entries are owned by their sheet: deleting a sheet deletes all of its prefix
                // rows in the same operation.
                entity.HasOne(e => e.Sheet).WithMany(s => s.Entries).HasForeignKey(e => e.SheetId).OnDelete(DeleteBehavior.Cascade);
                // This index is not unique, so the same prefix may appear more than once in one
                // sheet. It speeds up prefix lookups within a sheet.
                entity.HasIndex(e => new { e.SheetId, e.Prefix })
                    .HasDatabaseName("IX_CarrierRateEntries_SheetId_Prefix");
            });
        }

        /// <summary>Configures a call bundle entity, its allowances and line usage.</summary>
        private static void ConfigureCallBundleEntities(ModelBuilder modelBuilder)
        {
            modelBuilder.Entity<CallBundle>(entity =>
            {
                entity.ToTable("CallBundles");
                // The unique rule applies only to rows where IsDeleted is 0, using SQL Server
                // filter syntax. For example, once bundle "B1" is soft-deleted (IsDeleted = 1), a
                // new bundle can use "B1" again.
                entity.HasIndex(e => e.Reference).IsUnique()
                    .HasFilter("[IsDeleted] = 0");
            });

            modelBuilder.Entity<CallBundleAllowance>(entity =>
            {
                entity.ToTable("CallBundleAllowances");
                // Allowances live and die with their bundle.
                entity.HasOne(e => e.CallBundle)
                    .WithMany(b => b.Allowances)
                    .HasForeignKey(e => e.CallBundleId)
                    .OnDelete(DeleteBehavior.Cascade);
                // A destination group that any bundle allowance still uses cannot be deleted.
                entity.HasOne(e => e.DestinationGroup)
                    .WithMany()
                    .HasForeignKey(e => e.DestinationGroupId)
                    .OnDelete(DeleteBehavior.Restrict);
                // A bundle can hold at most one allowance per destination group.
                entity.HasIndex(e => new { e.CallBundleId, e.DestinationGroupId })
                    .IsUnique()
                    .HasDatabaseName("IX_CallBundleAllowances_Bundle_Group");
            });

            modelBuilder.Entity<LineUsagePeriod>(entity =>
            {
                entity.ToTable("LineUsagePeriods");
                // Deleting a calling point cascades to its usage periods. Through the rule at
                // LineUsageAllowance, it also cascades to their allowances.
                entity.HasOne(e => e.CallingPoint)
                    .WithMany()
                    .HasForeignKey(e => e.CallingPointId)
                    .OnDelete(DeleteBehavior.Cascade);
                // One usage row per line per PeriodStart. Writing a second row for the same line
                // and period start fails instead of splitting the usage.
                entity.HasIndex(e => new { e.CallingPointId, e.PeriodStart })
                    .IsUnique()
                    .HasDatabaseName("IX_LineUsagePeriods_Line_Period");
            });

            modelBuilder.Entity<LineUsageAllowance>(entity =>
            {
                entity.ToTable("LineUsageAllowances");
                // A period's allowance rows are removed together with the period.
                entity.HasOne(e => e.LineUsagePeriod)
                    .WithMany(p => p.Allowances)
                    .HasForeignKey(e => e.LineUsagePeriodId)
                    .OnDelete(DeleteBehavior.Cascade);
                // As with bundle allowances, this blocks deleting a destination group that still
                // has usage recorded against it.
                entity.HasOne(e => e.DestinationGroup)
                    .WithMany()
                    .HasForeignKey(e => e.DestinationGroupId)
                    .OnDelete(DeleteBehavior.Restrict);
                // Each period tracks at most one allowance row per destination group. Updates must
                // modify that row rather than add another.
                entity.HasIndex(e => new { e.LineUsagePeriodId, e.DestinationGroupId })
                    .IsUnique()
                    .HasDatabaseName("IX_LineUsageAllowances_Period_Group");
            });
        }

        /// <summary>Configures destination groups.</summary>
        private static void ConfigureDestinationGroupEntities(ModelBuilder modelBuilder)
        {
            modelBuilder.Entity<DestinationGroup>(entity =>
            {
                entity.HasKey(e => e.Id);
                entity.ToTable("DestinationGroups");
            });
        }

        /// <summary>Configures destination group prefix mappings (many-to-many).</summary>
        private static void ConfigureDestinationGroupMappingEntities(ModelBuilder modelBuilder)
        {
            modelBuilder.Entity<DestinationGroupMapping>(entity =>
            {
                entity.HasKey(e => e.Id);
                entity.ToTable("DestinationGroupMappings");
                // Deleting a destination group deletes its prefix mappings.
                entity.HasOne(e => e.DestinationGroup)
                    .WithMany(g => g.Mappings)
                    .HasForeignKey(e => e.DestinationGroupId)
                    .OnDelete(DeleteBehavior.Cascade);
                // The unique index on Prefix alone means a prefix can map to at most one
                // destination group across the whole table. Adding the same prefix to a second
                // group fails at SaveChanges.
                entity.HasIndex(e => e.Prefix)
                    .IsUnique()
                    .HasDatabaseName("IX_DestinationGroupMappings_Prefix");
            });
        }

        #endregion
    }
}
