/*
 * EF Core migration that adds network settings to the SimSolutions table and links IpAllocations
 * rows to a SimSolution. Up adds a flag, two resolver strings and three optional Guid reference
 * columns, then indexes those Guid columns, then adds foreign keys on them. Down undoes the same
 * changes in reverse dependency order: foreign keys first, then indexes, then columns.
 */
using System;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace DataModels.Migrations
{
    /// <inheritdoc />
    [Microsoft.EntityFrameworkCore.Infrastructure.DbContextAttribute(typeof(DataModels.DbContext.SqlDbContext))]
    [Migration("20260323093558_EnhanceSimSolutionNetworkSettings")]
    public partial class EnhanceSimSolutionNetworkSettings : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // The column is NOT NULL with a default of false, so rows already in SimSolutions
            // receive false. SQL Server would reject adding a NOT NULL column without a default to
            // a table that already holds rows.
            migrationBuilder.AddColumn<bool>(
                name: "AvailableToChildOrganisations",
                table: "SimSolutions",
                type: "bit",
                nullable: false,
                defaultValue: false);

            // This column is nullable, so existing SimSolutions need no coverage profile. The
            // foreign key added further down then accepts null here.
            migrationBuilder.AddColumn<Guid>(
                name: "DefaultCoverageProfileId",
                table: "SimSolutions",
                type: "uniqueidentifier",
                nullable: true);

            // The declared nvarchar(50) and maxLength 50 agree, so the database and the EF model
            // both cap the value at 50 characters.
            migrationBuilder.AddColumn<string>(
                name: "PrimaryDnsResolver",
                table: "SimSolutions",
                type: "nvarchar(50)",
                maxLength: 50,
                nullable: true);

            migrationBuilder.AddColumn<string>(
                name: "SecondaryDnsResolver",
                table: "SimSolutions",
                type: "nvarchar(50)",
                maxLength: 50,
                nullable: true);

            migrationBuilder.AddColumn<Guid>(
                name: "VrfId",
                table: "SimSolutions",
                type: "uniqueidentifier",
                nullable: true);

            // This column is nullable, so existing allocations stay unlinked until a SimSolution
            // is assigned to them.
            migrationBuilder.AddColumn<Guid>(
                name: "SimSolutionId",
                table: "IpAllocations",
                type: "uniqueidentifier",
                nullable: true);

            // Each new foreign key column gets its own index. This supports joins on the column
            // and the lookups the constraint makes when a referenced row is deleted.
            migrationBuilder.CreateIndex(
                name: "IX_SimSolutions_DefaultCoverageProfileId",
                table: "SimSolutions",
                column: "DefaultCoverageProfileId");

            migrationBuilder.CreateIndex(
                name: "IX_SimSolutions_VrfId",
                table: "SimSolutions",
                column: "VrfId");

            migrationBuilder.CreateIndex(
                name: "IX_IpAllocations_SimSolutionId",
                table: "IpAllocations",
                column: "SimSolutionId");

            // The foreign keys come after the columns they use. Restrict makes deleting a
            // SimSolution fail while any IpAllocation still references it, rather than cascading
            // the delete or nulling the reference.
            migrationBuilder.AddForeignKey(
                name: "FK_IpAllocations_SimSolutions_SimSolutionId",
                table: "IpAllocations",
                column: "SimSolutionId",
                principalTable: "SimSolutions",
                principalColumn: "Id",
                onDelete: ReferentialAction.Restrict);

            migrationBuilder.AddForeignKey(
                name: "FK_SimSolutions_SimNetworkCoverageProfiles_DefaultCoverageProfileId",
                table: "SimSolutions",
                column: "DefaultCoverageProfileId",
                principalTable: "SimNetworkCoverageProfiles",
                principalColumn: "Id",
                onDelete: ReferentialAction.Restrict);

            migrationBuilder.AddForeignKey(
                name: "FK_SimSolutions_Vrfs_VrfId",
                table: "SimSolutions",
                column: "VrfId",
                principalTable: "Vrfs",
                principalColumn: "Id",
                onDelete: ReferentialAction.Restrict);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // The foreign keys are dropped first, because the columns they reference cannot be
            // dropped while the constraints still exist.
            migrationBuilder.DropForeignKey(
                name: "FK_IpAllocations_SimSolutions_SimSolutionId",
                table: "IpAllocations");

            migrationBuilder.DropForeignKey(
                name: "FK_SimSolutions_SimNetworkCoverageProfiles_DefaultCoverageProfileId",
                table: "SimSolutions");

            migrationBuilder.DropForeignKey(
                name: "FK_SimSolutions_Vrfs_VrfId",
                table: "SimSolutions");

            // Indexes are dropped before the columns they cover, since SQL Server refuses to drop
            // a column that an index still uses.
            migrationBuilder.DropIndex(
                name: "IX_SimSolutions_DefaultCoverageProfileId",
                table: "SimSolutions");

            migrationBuilder.DropIndex(
                name: "IX_SimSolutions_VrfId",
                table: "SimSolutions");

            migrationBuilder.DropIndex(
                name: "IX_IpAllocations_SimSolutionId",
                table: "IpAllocations");

            // Dropping these columns discards their stored values. Running Up again recreates them
            // as false or null.
            migrationBuilder.DropColumn(
                name: "AvailableToChildOrganisations",
                table: "SimSolutions");

            migrationBuilder.DropColumn(
                name: "DefaultCoverageProfileId",
                table: "SimSolutions");

            migrationBuilder.DropColumn(
                name: "PrimaryDnsResolver",
                table: "SimSolutions");

            migrationBuilder.DropColumn(
                name: "SecondaryDnsResolver",
                table: "SimSolutions");

            migrationBuilder.DropColumn(
                name: "VrfId",
                table: "SimSolutions");

            migrationBuilder.DropColumn(
                name: "SimSolutionId",
                table: "IpAllocations");
        }
    }
}
