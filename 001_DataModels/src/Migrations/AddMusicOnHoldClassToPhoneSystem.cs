/*
 * Adds five columns in Up and drops the same five in Down, so reverting this EF Core migration
 * restores the PhoneSystems and CallingPoints schema but loses any data stored in those columns.
 * Its attributes bind it to SqlDbContext and order it by its timestamped identifier.
 */
using DataModels.DbContext;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace DataModels.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(SqlDbContext))]
    [Migration("20260109140438_AddMusicOnHoldClassToPhoneSystem")]
    public partial class AddMusicOnHoldClassToPhoneSystem : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // The column is non-nullable, so existing PhoneSystems rows need a default, and each
            // one receives 3.
            migrationBuilder.AddColumn<int>(
                name: "MusicOnHoldClass",
                table: "PhoneSystems",
                type: "int",
                nullable: false,
                defaultValue: 3);

            // All four CallingPoints columns are nullable, so existing rows simply get null and no
            // default is needed.
            migrationBuilder.AddColumn<bool>(
                name: "DetectCallActions",
                table: "CallingPoints",
                type: "bit",
                nullable: true);

            migrationBuilder.AddColumn<bool>(
                name: "GenerateCallSummary",
                table: "CallingPoints",
                type: "bit",
                nullable: true);

            // nvarchar(max) sets no length limit on the stored text.
            migrationBuilder.AddColumn<string>(
                name: "NotificationEmailAddressesJson",
                table: "CallingPoints",
                type: "nvarchar(max)",
                nullable: true);

            migrationBuilder.AddColumn<bool>(
                name: "TranscribeCalls",
                table: "CallingPoints",
                type: "bit",
                nullable: true);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Reapplying Up after this gives 3 for MusicOnHoldClass and null for the others, not
            // the dropped values.
            migrationBuilder.DropColumn(
                name: "MusicOnHoldClass",
                table: "PhoneSystems");

            migrationBuilder.DropColumn(
                name: "DetectCallActions",
                table: "CallingPoints");

            migrationBuilder.DropColumn(
                name: "GenerateCallSummary",
                table: "CallingPoints");

            migrationBuilder.DropColumn(
                name: "NotificationEmailAddressesJson",
                table: "CallingPoints");

            migrationBuilder.DropColumn(
                name: "TranscribeCalls",
                table: "CallingPoints");
        }
    }
}
