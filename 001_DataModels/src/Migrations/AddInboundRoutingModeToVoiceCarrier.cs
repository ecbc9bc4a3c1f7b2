/*
 * Adds two nullable columns to the Carriers table in Up and drops the same two in Down, so
 * applying and then reverting the migration leaves the schema as it was.
 */
#pragma warning disable CA1814 // Prefer jagged arrays over multidimensional

namespace DataModels.Migrations
{
    using DataModels.DbContext;
    using Microsoft.EntityFrameworkCore;
    using Microsoft.EntityFrameworkCore.Infrastructure;
    using Microsoft.EntityFrameworkCore.Migrations;
    using Microsoft.EntityFrameworkCore.Storage.ValueConversion;

    /// <inheritdoc />
    [DbContext(typeof(SqlDbContext))]
    [Migration("20260112101641_AddInboundRoutingModeToVoiceCarrier")]
    public partial class AddInboundRoutingModeToVoiceCarrier : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // The column is a nullable int, so existing carrier rows get null and no default value
            // is needed when it is added.
            migrationBuilder.AddColumn<int>(
                name: "InboundRoutingMode",
                table: "Carriers",
                type: "int",
                nullable: true);

            // nvarchar(max) puts no length limit on the stored username, and nullable again lets
            // existing rows stay valid.
            migrationBuilder.AddColumn<string>(
                name: "InboundUsername",
                table: "Carriers",
                type: "nvarchar(max)",
                nullable: true);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropping the columns discards any values stored in them, and reapplying Up brings
            // them back holding null.
            migrationBuilder.DropColumn(
                name: "InboundRoutingMode",
                table: "Carriers");

            migrationBuilder.DropColumn(
                name: "InboundUsername",
                table: "Carriers");
        }
    }
}
