/*
 * Applies one schema change to the SQL Server database behind SqlDbContext, and can also undo it.
 * Up removes four text columns from CallDetailRecord, adds five boolean columns to PhoneSystems
 * and five optional integer columns to CallingPoints, and lets CallDetailRecord.PhoneSystemId hold
 * null. Down reverses each of these changes. The four removed columns come back empty, because
 * dropping them discards their values. The migrations tooling calls Up or Down depending on which
 * way the database is being moved, and neither method reads any row data.
 */
using System;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace DataModels.Migrations
{
    /// <inheritdoc />
    [Microsoft.EntityFrameworkCore.Infrastructure.DbContext(typeof(global::DataModels.DbContext.SqlDbContext))]
    [Migration("20260109130731_AddTranscriptionAndAiSettings")]
    public partial class AddTranscriptionAndAiSettings : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Dropping these four columns deletes whatever they hold. Down recreates them with
            // their old types and lengths but cannot restore the values, so rolling back does not
            // undo this data loss.
            migrationBuilder.DropColumn(
                name: "MediaCallId",
                table: "CallDetailRecord");

            migrationBuilder.DropColumn(
                name: "RoutedTo",
                table: "CallDetailRecord");

            migrationBuilder.DropColumn(
                name: "SipCallId",
                table: "CallDetailRecord");

            migrationBuilder.DropColumn(
                name: "SipResponseCode",
                table: "CallDetailRecord");

            // The column is NOT NULL, and the default of false is what lets it be added to a table
            // that already has rows. Every existing phone system starts with this flag and the
            // four flags after it set to false.
            migrationBuilder.AddColumn<bool>(
                name: "DefaultDetectCallActions",
                table: "PhoneSystems",
                type: "bit",
                nullable: false,
                defaultValue: false);

            migrationBuilder.AddColumn<bool>(
                name: "DefaultGenerateCallSummary",
                table: "PhoneSystems",
                type: "bit",
                nullable: false,
                defaultValue: false);

            migrationBuilder.AddColumn<bool>(
                name: "DefaultGenerateVoicemailSummary",
                table: "PhoneSystems",
                type: "bit",
                nullable: false,
                defaultValue: false);

            migrationBuilder.AddColumn<bool>(
                name: "DefaultTranscribeCalls",
                table: "PhoneSystems",
                type: "bit",
                nullable: false,
                defaultValue: false);

            migrationBuilder.AddColumn<bool>(
                name: "DefaultTranscribeVoicemails",
                table: "PhoneSystems",
                type: "bit",
                nullable: false,
                defaultValue: false);

            // These five columns allow null and have no default, so each existing calling point
            // holds null in all of them after Up. Only their type is fixed here, not what their
            // integer values mean.
            migrationBuilder.AddColumn<int>(
                name: "featureDetectCallActions",
                table: "CallingPoints",
                type: "int",
                nullable: true);

            migrationBuilder.AddColumn<int>(
                name: "featureGenerateCallSummary",
                table: "CallingPoints",
                type: "int",
                nullable: true);

            migrationBuilder.AddColumn<int>(
                name: "featureGenerateVoicemailSummary",
                table: "CallingPoints",
                type: "int",
                nullable: true);

            migrationBuilder.AddColumn<int>(
                name: "featureTranscribeCalls",
                table: "CallingPoints",
                type: "int",
                nullable: true);

            migrationBuilder.AddColumn<int>(
                name: "featureTranscribeVoicemails",
                table: "CallingPoints",
                type: "int",
                nullable: true);

            // The column keeps its uniqueidentifier type and only stops being required, so call
            // records can now be stored without a PhoneSystemId. oldClrType and oldType describe
            // the earlier definition of the column, which had the same type and did not allow
            // null.
            migrationBuilder.AlterColumn<Guid>(
                name: "PhoneSystemId",
                table: "CallDetailRecord",
                type: "uniqueidentifier",
                nullable: true,
                oldClrType: typeof(Guid),
                oldType: "uniqueidentifier");
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Down first drops the ten columns that Up added, so any settings stored in them are
            // lost on rollback.
            migrationBuilder.DropColumn(
                name: "DefaultDetectCallActions",
                table: "PhoneSystems");

            migrationBuilder.DropColumn(
                name: "DefaultGenerateCallSummary",
                table: "PhoneSystems");

            migrationBuilder.DropColumn(
                name: "DefaultGenerateVoicemailSummary",
                table: "PhoneSystems");

            migrationBuilder.DropColumn(
                name: "DefaultTranscribeCalls",
                table: "PhoneSystems");

            migrationBuilder.DropColumn(
                name: "DefaultTranscribeVoicemails",
                table: "PhoneSystems");

            migrationBuilder.DropColumn(
                name: "featureDetectCallActions",
                table: "CallingPoints");

            migrationBuilder.DropColumn(
                name: "featureGenerateCallSummary",
                table: "CallingPoints");

            migrationBuilder.DropColumn(
                name: "featureGenerateVoicemailSummary",
                table: "CallingPoints");

            migrationBuilder.DropColumn(
                name: "featureTranscribeCalls",
                table: "CallingPoints");

            migrationBuilder.DropColumn(
                name: "featureTranscribeVoicemails",
                table: "CallingPoints");

            // Reverting PhoneSystemId to NOT NULL can only succeed when every existing row ends up
            // with a value. The defaultValue supplies one for the column, and oldNullable: true
            // records the nullable state that Up created.
            migrationBuilder.AlterColumn<Guid>(
                name: "PhoneSystemId",
                table: "CallDetailRecord",
                type: "uniqueidentifier",
                nullable: false,
                defaultValue: new Guid("00000000-0000-0000-0000-000000000000"),
                oldClrType: typeof(Guid),
                oldType: "uniqueidentifier",
                oldNullable: true);

            // The four columns come back as nullable nvarchar with maximum lengths of 100, 100,
            // 100 and 50, matching their shape before Up, and every row holds null in them after
            // the rollback.
            migrationBuilder.AddColumn<string>(
                name: "MediaCallId",
                table: "CallDetailRecord",
                type: "nvarchar(100)",
                maxLength: 100,
                nullable: true);

            migrationBuilder.AddColumn<string>(
                name: "RoutedTo",
                table: "CallDetailRecord",
                type: "nvarchar(100)",
                maxLength: 100,
                nullable: true);

            migrationBuilder.AddColumn<string>(
                name: "SipCallId",
                table: "CallDetailRecord",
                type: "nvarchar(100)",
                maxLength: 100,
                nullable: true);

            migrationBuilder.AddColumn<string>(
                name: "SipResponseCode",
                table: "CallDetailRecord",
                type: "nvarchar(50)",
                maxLength: 50,
                nullable: true);
        }
    }
}
