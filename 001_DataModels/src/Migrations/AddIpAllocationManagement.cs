/*
 * Reverts the IP allocation schema change for SqlDbContext by removing the IpAllocations table and
 * restoring a RequiredRole column on OrderApprovals.
 */
using DataModels.DbContext;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace DataModels.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(SqlDbContext))]
    [Migration("20260211100601_AddIpAllocationManagement")]
    public partial class AddIpAllocationManagement : Migration
    {
        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropping the table also deletes every row stored in it.
            migrationBuilder.DropTable(
                name: "IpAllocations");

            // The column is nullable, so existing OrderApprovals rows take null and need no
            // default value.
            migrationBuilder.AddColumn<string>(
                name: "RequiredRole",
                table: "OrderApprovals",
                type: "nvarchar(100)",
                maxLength: 100,
                nullable: true);
        }
    }
}
