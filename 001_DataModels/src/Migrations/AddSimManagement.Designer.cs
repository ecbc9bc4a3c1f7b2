#pragma warning disable CS1591

namespace DataModels.Migrations;

using System;
using DataModels.DbContext;
using global::Microsoft.EntityFrameworkCore;
using global::Microsoft.EntityFrameworkCore.Infrastructure;
using global::Microsoft.EntityFrameworkCore.Migrations;

[DbContext(typeof(SqlDbContext))]
[Migration("20251226183244_AddSimManagement")]
public partial class AddSimManagement : Migration
{
    /// <inheritdoc />
    protected override void Up(MigrationBuilder migrationBuilder)
    {
        migrationBuilder.CreateTable(
            @"Apns",
            table => {
                return new
                {
                    Id = table.Column<Guid>(@"uniqueidentifier", nullable: false),
                    Name = table.Column<string>("nvarchar(100)", maxLength: 100, nullable: false),
                    Description = table.Column<string>("nvarchar(500)", maxLength: 500, nullable: false),
                    PrivateOrganisationId = table.Column<Guid>(@"uniqueidentifier", nullable: true),
                    CreatedAt = table.Column<DateTime>(@"datetime2", nullable: false),
                    CreatedAtUtc = table.Column<DateTime>(@"datetime2", nullable: true),
                    IsActive = table.Column<bool>(@"bit", nullable: false),
                    DeletedAt = table.Column<DateTime>(@"datetime2", nullable: true)
                };
            },
            constraints: table => {
                table.PrimaryKey(@"PK_Apns", x => x.Id);
                table.ForeignKey(
                    name: @"FK_Apns_Organisations_PrivateOrganisationId",
                    column: x => x.PrivateOrganisationId,
                    principalTable: @"Organisations",
                    principalColumn: @"Id",
                    onDelete: ReferentialAction.Restrict);
            });

        migrationBuilder.CreateTable(
            @"SimSolutions",
            table => {
                return new
                {
                    Id = table.Column<Guid>(@"uniqueidentifier", nullable: false),
                    Name = table.Column<string>(@"nvarchar(200)", maxLength: 200, nullable: false),
                    Description = table.Column<string>(@"nvarchar(100)", maxLength: 100, nullable: false),
                    OrganisationId = table.Column<Guid>(@"uniqueidentifier", nullable: false),
                    CreatedAt = table.Column<DateTime>(@"datetime2", nullable: false),
                    CreatedAtUtc = table.Column<DateTime>(@"datetime2", nullable: true)
                };
            },
            constraints: table => {
                table.PrimaryKey(@"PK_SimSolutions", x => x.Id);
                table.ForeignKey(
                    name: @"FK_SimSolutions_Organisations_OrganisationId",
                    column: x => x.OrganisationId,
                    principalTable: @"Organisations",
                    principalColumn: @"Id",
                    onDelete: ReferentialAction.Restrict);
            });

        migrationBuilder.CreateTable(
            @"SimCarrierApns",
            table => {
                return new
                {
                    Id = table.Column<Guid>(@"uniqueidentifier", nullable: false),
                    MobileCarrierId = table.Column<Guid>(@"uniqueidentifier", nullable: false),
                    ApnId = table.Column<Guid>(@"uniqueidentifier", nullable: false),
                    Priority = table.Column<int>(@"int", nullable: false),
                    IsDefault = table.Column<bool>(@"bit", nullable: false),
                    IsActive = table.Column<bool>(@"bit", nullable: false),
                    CreatedAt = table.Column<DateTime>(@"datetime2", nullable: false),
                    CreatedAtUtc = table.Column<DateTime>(@"datetime2", nullable: true)
                };
            },
            constraints: table => {
                table.PrimaryKey(@"PK_SimCarrierApns", x => x.Id);
                table.ForeignKey(
                    name: @"FK_SimCarrierApns_Apns_ApnId",
                    column: x => x.ApnId,
                    principalTable: @"Apns",
                    principalColumn: @"Id",
                    onDelete: ReferentialAction.Restrict);
                table.ForeignKey(
                    name: @"FK_SimCarrierApns_Carriers_MobileCarrierId",
                    column: x => x.MobileCarrierId,
                    principalTable: @"Carriers",
                    principalColumn: @"Id",
                    onDelete: ReferentialAction.Restrict);
            });

        migrationBuilder.CreateTable(
            @"Sims",
            table => {
                return new
                {
                    Id = table.Column<Guid>(@"uniqueidentifier", nullable: false),
                    ICCID = table.Column<string>(@"nvarchar(22)", maxLength: 22, nullable: false),
                    IMSI = table.Column<string>(@"nvarchar(15)", maxLength: 15, nullable: false),
                    MSISDN = table.Column<string>(@"nvarchar(15)", maxLength: 15, nullable: true),
                    ActivationCode = table.Column<string>(@"nvarchar(15)", maxLength: 15, nullable: true),
                    ManagementUrl = table.Column<string>(@"nvarchar(200)", maxLength: 200, nullable: false),
                    Status = table.Column<int>(@"int", nullable: false),
                    Source = table.Column<int>(@"int", nullable: false),
                    Notes = table.Column<string>(@"nvarchar(100)", maxLength: 100, nullable: false),
                    MobileCarrierId = table.Column<Guid>(@"uniqueidentifier", nullable: false),
                    SimSolutionId = table.Column<Guid>(@"uniqueidentifier", nullable: true),
                    CreatedAt = table.Column<DateTime>(@"datetime2", nullable: false),
                    CreatedAtUtc = table.Column<DateTime>(@"datetime2", nullable: true),
                    IsDeleted = table.Column<bool>(@"bit", nullable: false),
                    DeletedAt = table.Column<DateTime>(@"datetime2", nullable: true)
                };
            },
            constraints: table => {
                table.PrimaryKey(@"PK_Sims", x => x.Id);
                table.ForeignKey(
                    name: @"FK_Sims_Carriers_MobileCarrierId",
                    column: x => x.MobileCarrierId,
                    principalTable: @"Carriers",
                    principalColumn: @"Id",
                    onDelete: ReferentialAction.Restrict);
                table.ForeignKey(
                    name: @"FK_Sims_SimSolutions_SimSolutionId",
                    column: x => x.SimSolutionId,
                    principalTable: @"SimSolutions",
                    principalColumn: @"Id",
                    onDelete: ReferentialAction.Restrict);
            });

        migrationBuilder.CreateTable(
            @"SimAllocations",
            table => {
                return new
                {
                    Id = table.Column<Guid>(@"uniqueidentifier", nullable: false),
                    SimId = table.Column<Guid>(@"uniqueidentifier", nullable: false),
                    AllocatedById = table.Column<Guid>(@"uniqueidentifier", nullable: false),
                    AllocatedToId = table.Column<Guid>(@"uniqueidentifier", nullable: false),
                    PrimaryAllocation = table.Column<bool>(@"bit", nullable: false),
                    ServiceProductTypeId = table.Column<Guid>(@"uniqueidentifier", nullable: true),
                    IsDeleted = table.Column<bool>(@"bit", nullable: false),
                    CreatedAt = table.Column<DateTime>(@"datetime2", nullable: false),
                    CreatedAtUtc = table.Column<DateTime>(@"datetime2", nullable: true),
                    Notes = table.Column<string>(@"nvarchar(500)", maxLength: 500, nullable: true),
                    IsActive = table.Column<bool>(@"bit", nullable: false),
                    AllocatedAt = table.Column<DateTime>(@"datetime2", nullable: false),
                    AllocationReference = table.Column<string>(@"nvarchar(max)", nullable: true),
                    ReleasedAt = table.Column<DateTime>(@"datetime2", nullable: true),
                    ReleaseReason = table.Column<string>(@"nvarchar(max)", nullable: true),
                    ReleasedByUserId = table.Column<string>(@"nvarchar(max)", nullable: true)
                };
            },
            constraints: table => {
                table.PrimaryKey(@"PK_SimAllocations", x => x.Id);
                table.ForeignKey(
                    name: @"FK_SimAllocations_Organisations_AllocatedById",
                    column: x => x.AllocatedById,
                    principalTable: @"Organisations",
                    principalColumn: @"Id",
                    onDelete: ReferentialAction.Restrict);
                table.ForeignKey(
                    name: @"FK_SimAllocations_Organisations_AllocatedToId",
                    column: x => x.AllocatedToId,
                    principalTable: @"Organisations",
                    principalColumn: @"Id",
                    onDelete: ReferentialAction.Restrict);
                table.ForeignKey(
                    name: @"FK_SimAllocations_ServiceProductTypes_ServiceProductTypeId",
                    column: x => x.ServiceProductTypeId,
                    principalTable: @"ServiceProductTypes",
                    principalColumn: @"Id",
                    onDelete: ReferentialAction.Restrict);
                table.ForeignKey(
                    name: @"FK_SimAllocations_Sims_SimId",
                    column: x => x.SimId,
                    principalTable: @"Sims",
                    principalColumn: @"Id",
                    onDelete: ReferentialAction.Restrict);
            });

        migrationBuilder.CreateIndex(
            name: @"IX_Apns_Name",
            table: @"Apns",
            column: @"Name");

        migrationBuilder.CreateIndex(
            name: @"IX_Apns_PrivateOrganisationId",
            table: @"Apns",
            column: @"PrivateOrganisationId");

        migrationBuilder.CreateIndex(
            name: @"IX_SimAllocations_AllocatedById",
            table: @"SimAllocations",
            column: @"AllocatedById");

        migrationBuilder.CreateIndex(
            name: @"IX_SimAllocations_AllocatedToId",
            table: @"SimAllocations",
            column: @"AllocatedToId");

        migrationBuilder.CreateIndex(
            name: @"IX_SimAllocations_ServiceProductTypeId",
            table: @"SimAllocations",
            column: @"ServiceProductTypeId");

        migrationBuilder.CreateIndex(
            name: @"IX_SimAllocations_SimId_AllocatedToId",
            table: @"SimAllocations",
            columns: new[] { @"SimId", @"AllocatedToId" });

        migrationBuilder.CreateIndex(
            name: @"IX_SimAllocations_SimId_PrimaryAllocation",
            table: @"SimAllocations",
            columns: new[] { @"SimId", @"PrimaryAllocation" },
            unique: true,
            filter: @"[PrimaryAllocation] = 1 AND [IsDeleted] = 0");

        migrationBuilder.CreateIndex(
            name: @"IX_SimCarrierApns_ApnId",
            table: @"SimCarrierApns",
            column: @"ApnId");

        migrationBuilder.CreateIndex(
            name: @"IX_SimCarrierApns_CarrierId_ApnId",
            table: @"SimCarrierApns",
            columns: new[] { @"MobileCarrierId", @"ApnId" },
            unique: true);

        migrationBuilder.CreateIndex(
            name: @"IX_Sims_CarrierId_Status",
            table: @"Sims",
            columns: new[] { @"MobileCarrierId", @"Status" });

        migrationBuilder.CreateIndex(
            name: @"IX_Sims_ICCID",
            table: @"Sims",
            column: @"ICCID",
            unique: true);

        migrationBuilder.CreateIndex(
            name: @"IX_Sims_IMSI",
            table: @"Sims",
            column: @"IMSI",
            unique: true);

        migrationBuilder.CreateIndex(
            name: @"IX_Sims_SimSolutionId",
            table: @"Sims",
            column: @"SimSolutionId");

        migrationBuilder.CreateIndex(
            name: @"IX_SimSolutions_OrganisationId",
            table: @"SimSolutions",
            column: @"OrganisationId");
    }

    /// <inheritdoc />
    protected override void Down(MigrationBuilder migrationBuilder)
    {
        migrationBuilder.DropTable(
            name: @"SimAllocations");

        migrationBuilder.DropTable(
            name: @"SimCarrierApns");

        migrationBuilder.DropTable(
            name: @"Sims");

        migrationBuilder.DropTable(
            name: @"Apns");

        migrationBuilder.DropTable(
            name: @"SimSolutions");
    }
}
#pragma warning restore CS1591
