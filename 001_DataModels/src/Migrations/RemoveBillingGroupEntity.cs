/*
 * Applies an Entity Framework Core schema change for SqlDbContext that deletes the BillingGroups
 * table, along with the foreign keys, indexes and columns pointing to it from CallingPoints,
 * PhoneSystems, PstnNumber, PstnNumberAllocations and SipTrunks, and then adds billing settings
 * columns to Organisations. Up runs its steps in dependency order: constraints first, then the
 * referenced table, then indexes, then the columns those indexes covered. Any data held in the
 * removed table and columns is lost once this runs.
 */
using DataModels.DbContext;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

namespace DataModels.Migrations;

/// <inheritdoc />
[DbContextAttribute(typeof(SqlDbContext))]
[Migration("20251123120424_RemoveBillingGroupEntity")]
public partial class RemoveBillingGroupEntity : Migration
{
    /// <summary>
    /// Runs against SQL Server types (bit, decimal(18,2)); each operation depends on the ones
    /// before it, so reordering them can make the migration fail partway.
    /// </summary>
    protected override void Up(MigrationBuilder migrationBuilder)
    {
        // Every foreign key into BillingGroups must go before the table itself, since SQL Server
        // refuses to drop a table that is still referenced by a constraint.
        migrationBuilder.DropForeignKey(
            name: "FK_CallingPoints_BillingGroups_BillingGroupId",
            table: "CallingPoints");

        migrationBuilder.DropForeignKey(
            name: "FK_CallingPoints_BillingGroups_UpstreamBillingGroupId",
            table: "CallingPoints");

        migrationBuilder.DropForeignKey(
            name: "FK_PhoneSystems_BillingGroups_BillingGroupId",
            table: "PhoneSystems");

        migrationBuilder.DropForeignKey(
            name: "FK_PhoneSystems_BillingGroups_UpstreamBillingGroupId",
            table: "PhoneSystems");

        migrationBuilder.DropForeignKey(
            name: "FK_PstnNumber_BillingGroups_BillingGroupId",
            table: "PstnNumber");

        migrationBuilder.DropForeignKey(
            name: "FK_PstnNumberAllocations_BillingGroups_BillingGroupId",
            table: "PstnNumberAllocations");

        migrationBuilder.DropForeignKey(
            name: "FK_PstnNumberAllocations_BillingGroups_UpstreamBillingGroupId",
            table: "PstnNumberAllocations");

        migrationBuilder.DropForeignKey(
            name: "FK_SipTrunks_BillingGroups_BillingGroupId",
            table: "SipTrunks");

        migrationBuilder.DropForeignKey(
            name: "FK_SipTrunks_BillingGroups_UpstreamBillingGroupId",
            table: "SipTrunks");

        // Safe to drop here because the nine constraints above were its only references in this
        // migration; the indexes below live on the other tables and are unaffected.
        migrationBuilder.DropTable(
            name: "BillingGroups");

        // Indexes on the BillingGroupId and UpstreamBillingGroupId columns are removed before
        // those columns, because SQL Server will not drop a column that an index still uses.
        migrationBuilder.DropIndex(
            name: "IX_SipTrunks_BillingGroupId",
            table: "SipTrunks");

        migrationBuilder.DropIndex(
            name: "IX_SipTrunks_UpstreamBillingGroupId",
            table: "SipTrunks");

        migrationBuilder.DropIndex(
            name: "IX_PstnNumberAllocations_BillingGroupId",
            table: "PstnNumberAllocations");

        migrationBuilder.DropIndex(
            name: "IX_PstnNumberAllocations_UpstreamBillingGroupId",
            table: "PstnNumberAllocations");

        migrationBuilder.DropIndex(
            name: "IX_PstnNumber_BillingGroupId",
            table: "PstnNumber");

        migrationBuilder.DropIndex(
            name: "IX_PhoneSystems_BillingGroupId",
            table: "PhoneSystems");

        migrationBuilder.DropIndex(
            name: "IX_PhoneSystems_UpstreamBillingGroupId",
            table: "PhoneSystems");

        migrationBuilder.DropIndex(
            name: "IX_CallingPoints_BillingGroupId",
            table: "CallingPoints");

        migrationBuilder.DropIndex(
            name: "IX_CallingPoints_UpstreamBillingGroupId",
            table: "CallingPoints");

        // PstnNumber loses only BillingGroupId, while the other four tables lose both
        // BillingGroupId and UpstreamBillingGroupId, matching the indexes dropped above.
        migrationBuilder.DropColumn(
            name: "BillingGroupId",
            table: "SipTrunks");

        migrationBuilder.DropColumn(
            name: "UpstreamBillingGroupId",
            table: "SipTrunks");

        migrationBuilder.DropColumn(
            name: "BillingGroupId",
            table: "PstnNumberAllocations");

        migrationBuilder.DropColumn(
            name: "UpstreamBillingGroupId",
            table: "PstnNumberAllocations");

        migrationBuilder.DropColumn(
            name: "BillingGroupId",
            table: "PstnNumber");

        migrationBuilder.DropColumn(
            name: "BillingGroupId",
            table: "PhoneSystems");

        migrationBuilder.DropColumn(
            name: "UpstreamBillingGroupId",
            table: "PhoneSystems");

        migrationBuilder.DropColumn(
            name: "BillingGroupId",
            table: "CallingPoints");

        migrationBuilder.DropColumn(
            name: "UpstreamBillingGroupId",
            table: "CallingPoints");

        // New non-nullable columns need a default so existing Organisations rows can be filled;
        // every current organisation starts with this flag false.
        migrationBuilder.AddColumn<bool>(
            name: "BillingEnabled",
            table: "Organisations",
            type: "bit",
            nullable: false,
            defaultValue: false);

        migrationBuilder.AddColumn<bool>(
            name: "BlockCallsWhenLimitExceeded",
            table: "Organisations",
            type: "bit",
            nullable: false,
            defaultValue: false);

        // Existing rows get the integer 0 here, so whatever value 0 maps to in the model becomes
        // every current organisation's currency.
        migrationBuilder.AddColumn<int>(
            name: "Currency",
            table: "Organisations",
            type: "int",
            nullable: false,
            defaultValue: 0);

        // Nullable with no default, so existing organisations end up with a null daily limit
        // rather than a zero one.
        migrationBuilder.AddColumn<decimal>(
            name: "DailySpendLimit",
            table: "Organisations",
            type: "decimal(18,2)",
            nullable: true);

        migrationBuilder.AddColumn<bool>(
            name: "DoNotRaiseCharges",
            table: "Organisations",
            type: "bit",
            nullable: false,
            defaultValue: false);

        // Same as the daily limit: existing rows get null, and the two-decimal precision means a
        // value like 12.345 is stored as 12.35 by SQL Server.
        migrationBuilder.AddColumn<decimal>(
            name: "MonthlySpendLimit",
            table: "Organisations",
            type: "decimal(18,2)",
            nullable: true);
    }
}
