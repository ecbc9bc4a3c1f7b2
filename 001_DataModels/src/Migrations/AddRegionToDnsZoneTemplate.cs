using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Infrastructure;
using DataModels.DbContext;

#nullable disable

namespace DataModels.Migrations
{
    [DbContext(typeof(SqlDbContext))]
    [Migration("20260401190623_AddRegionToDnsZoneTemplate")]
    public partial class AddRegionToDnsZoneTemplate : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Add Region column to DnsZoneTemplates table
            migrationBuilder.AddColumn<int>(
                name: "Region",
                table: "DnsZoneTemplates",
                type: "int",
                nullable: false,
                defaultValue: 0);

            // Create unique index that allows only one default template per region
            // This is a filtered unique index that only applies when IsDefault = true
            migrationBuilder.CreateIndex(
                name: "IX_DnsZoneTemplates_Region_UniqueDefault",
                table: "DnsZoneTemplates",
                column: "Region",
                unique: true,
                filter: "[IsDefault] = 1");
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Drop the index before the column it covers, because SQL Server refuses to drop a
            // column that an index still references.
            migrationBuilder.DropIndex(
                name: "IX_DnsZoneTemplates_Region_UniqueDefault",
                table: "DnsZoneTemplates");

            // This discards every template's region. Running Up again puts all rows back in region
            // 0, so the filtered unique index would then fail if more than one template still has
            // IsDefault set.
            migrationBuilder.DropColumn(
                name: "Region",
                table: "DnsZoneTemplates");
        }
    }
}
