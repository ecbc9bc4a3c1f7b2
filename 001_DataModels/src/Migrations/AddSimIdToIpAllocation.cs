/*
 * Links IP allocations to SIM rows through a new nullable SimId column with an index and a foreign
 * key, then back-fills PermittedChildAllocations on existing rows. Up creates the column before
 * the index and foreign key that depend on it. Down removes them in reverse order, and leaves the
 * back-filled values in place.
 */
using System;
using DataModels.DbContext;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

#pragma warning disable CA1814 // Prefer jagged arrays over multidimensional

namespace DataModels.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(SqlDbContext))]
    [Migration("20260706154359_AddSimIdToIpAllocation")]
    public partial class AddSimIdToIpAllocation : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Nullable, so existing rows take NULL without a default value; the SetNull delete
            // rule below also needs a nullable column.
            migrationBuilder.AddColumn<Guid>(
                name: "SimId",
                table: "IpAllocations",
                type: "uniqueidentifier",
                nullable: true);

            // Speeds lookups of allocations by SimId and the referencing-row search made when a
            // Sims row is deleted.
            migrationBuilder.CreateIndex(
                name: "IX_IpAllocation_SimId",
                table: "IpAllocations",
                column: "SimId");

            // Deleting a Sims row clears SimId on its allocations instead of deleting them or
            // blocking the delete.
            migrationBuilder.AddForeignKey(
                name: "FK_IpAllocations_Sims_SimId",
                table: "IpAllocations",
                column: "SimId",
                principalTable: "Sims",
                principalColumn: "Id",
                onDelete: ReferentialAction.SetNull);

            // Back-fill PermittedChildAllocations = [30] for all existing allocations of type 3
            // that belong to a SIM solution and have no host-type restriction.
            migrationBuilder.Sql(@"
                UPDATE IpAllocations
                SET PermittedChildAllocations = '[30]'
                WHERE SimSolutionId IS NOT NULL
                  AND AllocationType = 3
                  AND (PermittedChildAllocations IS NULL OR PermittedChildAllocations = '' OR PermittedChildAllocations = '[]')");
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropped first, because the column cannot be removed while a constraint still
            // references it.
            migrationBuilder.DropForeignKey(
                name: "FK_IpAllocations_Sims_SimId",
                table: "IpAllocations");

            migrationBuilder.DropIndex(
                name: "IX_IpAllocation_SimId",
                table: "IpAllocations");

            // Any SimId links set since Up ran are lost here.
            migrationBuilder.DropColumn(
                name: "SimId",
                table: "IpAllocations");
            // Note: the PermittedChildAllocations back-fill is not reversed on rollback.
        }
    }
}
