/*
 * Adds and removes the SsoTenantDomains table for the SqlDbContext model: Up creates the table,
 * its foreign key to SsoProviderIntegrations and an index on that key, while Down drops the table
 * again.
 */
using System;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace DataModels.Migrations
{
    /// <inheritdoc />
    [DbContextAttribute(typeof(global::DataModels.DbContext.SqlDbContext))]
    [Migration("20251130180004_AddSsoTenantDomains")]
    public partial class AddSsoTenantDomains : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // LeadId is the only nullable column; the two string columns are limited to 255 and
            // 500 characters.
            migrationBuilder.CreateTable(
                name: "SsoTenantDomains",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uniqueidentifier", nullable: false),
                    SsoIntegrationId = table.Column<Guid>(type: "uniqueidentifier", nullable: false),
                    StripeOrganizationId = table.Column<string>(type: "nvarchar(255)", maxLength: 255, nullable: false),
                    LeadId = table.Column<string>(type: "nvarchar(500)", maxLength: 500, nullable: true),
                    Active = table.Column<bool>(type: "bit", nullable: false),
                    CreatedDate = table.Column<DateTime>(type: "datetime2", nullable: false),
                    ModifiedDate = table.Column<DateTime>(type: "datetime2", nullable: false)
                },
                constraints: table =>
                {
                    // Each row must carry a unique Guid Id.
                    table.PrimaryKey("PK_SsoTenantDomains", x => x.Id);
                    // With Restrict, deleting an SsoProviderIntegrations row that still has domain
                    // rows fails, so those rows must be deleted or reassigned first.
                    table.ForeignKey(
                        name: "FK_SsoTenantDomains_SsoProviderIntegrations_SsoIntegrationId",
                        column: x => x.SsoIntegrationId,
                        principalTable: "SsoProviderIntegrations",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                });

            // Speeds up lookups of domain rows by integration and the checks that the Restrict
            // rule runs.
            migrationBuilder.CreateIndex(
                name: "IX_SsoTenantDomains_SsoIntegrationId",
                table: "SsoTenantDomains",
                column: "SsoIntegrationId");
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropping the table also removes its keys and index, and discards all stored domain
            // rows.
            migrationBuilder.DropTable(
                name: "SsoTenantDomains");
        }
    }
}
