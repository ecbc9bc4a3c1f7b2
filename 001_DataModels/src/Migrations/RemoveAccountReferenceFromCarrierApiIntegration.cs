/*
 * Entity Framework Core migration that removes the AccountReference column from the
 * CarrierApiIntegrations table in Up and restores it in Down.
 */
using DataModels.DbContext;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace DataModels.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(SqlDbContext))]
    [Migration("20260209094716_RemoveAccountReferenceFromCarrierApiIntegration")]
    public partial class RemoveAccountReferenceFromCarrierApiIntegration : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Dropping the column deletes every value stored in it, so a later rollback cannot
            // bring that data back.
            migrationBuilder.DropColumn(
                name: "AccountReference",
                table: "CarrierApiIntegrations");
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // The column comes back as nullable so that existing rows, which get no value, still
            // satisfy it.
            migrationBuilder.AddColumn<string>(
                name: "AccountReference",
                table: "CarrierApiIntegrations",
                type: "nvarchar(max)",
                nullable: true);
        }
    }
}
