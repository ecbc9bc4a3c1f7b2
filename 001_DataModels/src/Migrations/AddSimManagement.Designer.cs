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
                var _temp0 = table.Column<Guid>(@"uniqueidentifier", nullable: false);
                var _temp1 = table.Column<string>("nvarchar(100)", maxLength: 100, nullable: false);
                var _temp2 = table.Column<string>("nvarchar(500)", maxLength: 500, nullable: false);
                var _temp3 = table.Column<Guid>(@"uniqueidentifier", nullable: true);
                var _temp4 = table.Column<DateTime>(@"datetime2", nullable: false);
                var _temp5 = table.Column<DateTime>(@"datetime2", nullable: true);
                var _temp6 = table.Column<bool>(@"bit", nullable: false);
                var _temp7 = table.Column<DateTime>(@"datetime2", nullable: true);
                return new
                {
                    Id = _temp0,
                    Name = _temp1,
                    Description = _temp2,
                    PrivateOrganisationId = _temp3,
                    CreatedAt = _temp4,
                    CreatedAtUtc = _temp5,
                    IsActive = _temp6,
                    DeletedAt = _temp7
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
                var _temp9 = table.Column<Guid>(@"uniqueidentifier", nullable: false);
                var _temp10 = table.Column<string>(@"nvarchar(200)", maxLength: 200, nullable: false);
                var _temp11 = table.Column<string>(@"nvarchar(100)", maxLength: 100, nullable: false);
                var _temp12 = table.Column<Guid>(@"uniqueidentifier", nullable: false);
                var _temp13 = table.Column<DateTime>(@"datetime2", nullable: false);
                var _temp14 = table.Column<DateTime>(@"datetime2", nullable: true);
                return new
                {
                    Id = _temp9,
                    Name = _temp10,
                    Description = _temp11,
                    OrganisationId = _temp12,
                    CreatedAt = _temp13,
                    CreatedAtUtc = _temp14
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
                var _temp15 = table.Column<Guid>(@"uniqueidentifier", nullable: false);
                var _temp16 = table.Column<Guid>(@"uniqueidentifier", nullable: false);
                var _temp17 = table.Column<Guid>(@"uniqueidentifier", nullable: false);
                var _temp18 = table.Column<int>(@"int", nullable: false);
                var _temp19 = table.Column<bool>(@"bit", nullable: false);
                var _temp20 = table.Column<bool>(@"bit", nullable: false);
                var _temp21 = table.Column<DateTime>(@"datetime2", nullable: false);
                var _temp22 = table.Column<DateTime>(@"datetime2", nullable: true);
                return new
                {
                    Id = _temp15,
                    MobileCarrierId = _temp16,
                    ApnId = _temp17,
                    Priority = _temp18,
                    IsDefault = _temp19,
                    IsActive = _temp20,
                    CreatedAt = _temp21,
                    CreatedAtUtc = _temp22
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
                var _temp23 = table.Column<Guid>(@"uniqueidentifier", nullable: false);
                var _temp24 = table.Column<string>(@"nvarchar(22)", maxLength: 22, nullable: false);
                var _temp25 = table.Column<string>(@"nvarchar(15)", maxLength: 15, nullable: false);
                var _temp26 = table.Column<string>(@"nvarchar(15)", maxLength: 15, nullable: true);
                var _temp27 = table.Column<string>(@"nvarchar(15)", maxLength: 15, nullable: true);
                var _temp28 = table.Column<string>(@"nvarchar(200)", maxLength: 200, nullable: false);
                var _temp29 = table.Column<int>(@"int", nullable: false);
                var _temp30 = table.Column<int>(@"int", nullable: false);
                var _temp31 = table.Column<string>(@"nvarchar(100)", maxLength: 100, nullable: false);
                var _temp32 = table.Column<Guid>(@"uniqueidentifier", nullable: false);
                var _temp33 = table.Column<Guid>(@"uniqueidentifier", nullable: true);
                var _temp34 = table.Column<DateTime>(@"datetime2", nullable: false);
                var _temp35 = table.Column<DateTime>(@"datetime2", nullable: true);
                var _temp36 = table.Column<bool>(@"bit", nullable: false);
                var _temp37 = table.Column<DateTime>(@"datetime2", nullable: true);
                return new
                {
                    Id = _temp23,
                    ICCID = _temp24,
                    IMSI = _temp25,
                    MSISDN = _temp26,
                    ActivationCode = _temp27,
                    ManagementUrl = _temp28,
                    Status = _temp29,
                    Source = _temp30,
                    Notes = _temp31,
                    MobileCarrierId = _temp32,
                    SimSolutionId = _temp33,
                    CreatedAt = _temp34,
                    CreatedAtUtc = _temp35,
                    IsDeleted = _temp36,
                    DeletedAt = _temp37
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
                var _temp39 = table.Column<Guid>(@"uniqueidentifier", nullable: false);
                var _temp40 = table.Column<Guid>(@"uniqueidentifier", nullable: false);
                var _temp41 = table.Column<Guid>(@"uniqueidentifier", nullable: false);
                var _temp42 = table.Column<Guid>(@"uniqueidentifier", nullable: false);
                var _temp43 = table.Column<bool>(@"bit", nullable: false);
                var _temp44 = table.Column<Guid>(@"uniqueidentifier", nullable: true);
                var _temp57 = table.Column<bool>(@"bit", nullable: false);
                var _temp45 = table.Column<DateTime>(@"datetime2", nullable: false);
                var _temp46 = table.Column<DateTime>(@"datetime2", nullable: true);
                var _temp47 = table.Column<string>(@"nvarchar(500)", maxLength: 500, nullable: true);
                var _temp48 = table.Column<bool>(@"bit", nullable: false);
                var _temp49 = table.Column<DateTime>(@"datetime2", nullable: false);
                var _temp51 = table.Column<string>(@"nvarchar(max)", nullable: true);
                var _temp52 = table.Column<DateTime>(@"datetime2", nullable: true);
                var _temp54 = table.Column<string>(@"nvarchar(max)", nullable: true);
                var _temp55 = table.Column<string>(@"nvarchar(max)", nullable: true);
                return new
                {
                    Id = _temp39,
                    SimId = _temp40,
                    AllocatedById = _temp41,
                    AllocatedToId = _temp42,
                    PrimaryAllocation = _temp43,
                    ServiceProductTypeId = _temp44,
                    IsDeleted = _temp57,
                    CreatedAt = _temp45,
                    CreatedAtUtc = _temp46,
                    Notes = _temp47,
                    IsActive = _temp48,
                    AllocatedAt = _temp49,
                    AllocationReference = _temp51,
                    ReleasedAt = _temp52,
                    ReleaseReason = _temp54,
                    ReleasedByUserId = _temp55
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
