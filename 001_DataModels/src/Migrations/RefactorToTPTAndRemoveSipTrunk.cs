/*
 * Down undoes a split of CallingPoints into per-type tables. It drops every foreign key that
 * points at the SingleLine, Service, Extension or Voicemail tables, then drops the per-type
 * tables. It then widens CallingPoints back into one shared table with a Discriminator column,
 * recreates SipTrunks, and rebuilds indexes and foreign keys so that dependent tables reference
 * CallingPoints again. MigrationBuilder runs the operations in the order they are added, and that
 * order carries the dependencies: constraints go before the tables they name, and columns and
 * tables exist before anything indexes or references them. Every column added to CallingPoints
 * here starts out null or at its stated default.
 */
using System;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace DataModels.Migrations
{
    /// <summary>
    /// Refactors CallingPoints from TPH (Table Per Hierarchy) to TPT (Table Per Type) and removes the SipTrunks table.
    /// </summary>
    public partial class RefactorToTPTAndRemoveSipTrunk : Migration
    {
        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // SQL Server refuses to drop a table while a foreign key still names it, so these
            // constraints are removed first. The referencing columns themselves stay, and the same
            // columns are bound to CallingPoints again at the end of Down, under names where
            // CallingPoints replaces the per-type table.
            migrationBuilder.DropForeignKey(
                name: "FK_AudioPlayoutItems_SingleLine_SingleLineId",
                table: "AudioPlayoutItems");

            // This constraint sits on CallingPoints' own Id column and names the Service table. It
            // has to go before Service is dropped further down, or that DropTable fails.
            migrationBuilder.DropForeignKey(
                name: "FK_CallingPoints_Service_Id",
                table: "CallingPoints");

            // This and the four drops after it cover every ExtensionId column shown pointing at
            // the Extension table. Each has a matching AddForeignKey near the end that points the
            // same column at CallingPoints instead.
            migrationBuilder.DropForeignKey(
                name: "FK_CallPackageAssignments_Extension_ExtensionId",
                table: "CallPackageAssignments");

            migrationBuilder.DropForeignKey(
                name: "FK_DirectoryAccessPermissions_Extension_ExtensionId",
                table: "DirectoryAccessPermissions");

            migrationBuilder.DropForeignKey(
                name: "FK_ExtensionCrmConfigurations_Extension_ExtensionId",
                table: "ExtensionCrmConfigurations");

            migrationBuilder.DropForeignKey(
                name: "FK_ExtensionRefreshTokens_Extension_ExtensionId",
                table: "ExtensionRefreshTokens");

            migrationBuilder.DropForeignKey(
                name: "FK_ExtensionUsagePeriods_Extension_ExtensionId",
                table: "ExtensionUsagePeriods");

            migrationBuilder.DropForeignKey(
                name: "FK_MobileAppLines_Extension_ExtensionId",
                table: "MobileAppLines");

            // VoicemailUserAccess.VoicemailId is released from the Voicemail table here and
            // reattached to CallingPoints in the last step of Down.
            migrationBuilder.DropForeignKey(
                name: "FK_VoicemailUserAccess_Voicemail_VoicemailId",
                table: "VoicemailUserAccess");

            // Drop order matters: SQL Server rejects DropTable on a table that a remaining foreign
            // key still references. If one of these tables references another in the list, keep
            // the referencing table earlier. Moving a drop up can stop the migration partway.
            migrationBuilder.DropTable(
                name: "BroadbandLines");

            migrationBuilder.DropTable(
                name: "Extension");

            migrationBuilder.DropTable(
                name: "ExternalNumber");

            migrationBuilder.DropTable(
                name: "Sensors");

            migrationBuilder.DropTable(
                name: "SharedVoicemails");

            migrationBuilder.DropTable(
                name: "SingleLine");

            migrationBuilder.DropTable(
                name: "SupervisorAlerts");

            // Service can only be dropped here because the constraint tying CallingPoints.Id to it
            // was removed at the start of Down.
            migrationBuilder.DropTable(
                name: "Service");

            migrationBuilder.DropTable(
                name: "Appliances");

            migrationBuilder.DropTable(
                name: "ExtensionVoicemails");

            migrationBuilder.DropTable(
                name: "SupervisorDevices");

            migrationBuilder.DropTable(
                name: "Voicemail");

            migrationBuilder.DropTable(
                name: "Sites");

            // After this drop, the remaining steps reshape CallingPoints itself and recreate
            // SipTrunks.
            migrationBuilder.DropTable(
                name: "SupervisorCertificates");

            // Renaming keeps the stored bit values exactly as they are, so the values are inverted
            // straight afterwards. An active row (1) then reads as not deleted (0), and the reverse.
            migrationBuilder.RenameColumn(
                name: "IsActive",
                table: "CallingPoints",
                newName: "IsDeleted");

            // This statement names the column IsDeleted, so it must run after the rename. The CASE
            // has no ELSE branch, so a NULL in the column would stay NULL rather than be flipped.
            migrationBuilder.Sql(
                "UPDATE [CallingPoints] SET [IsDeleted] = CASE [IsDeleted] WHEN 1 THEN 0 WHEN 0 THEN 1 END;");

            // CallingPoints now regains one column per mapped property of the types that share it.
            // SQL Server can only add a NOT NULL column to a table that already has rows if a
            // default is given. That is why every non-nullable column below carries defaultValue
            // and every other column is nullable.
            migrationBuilder.AddColumn<int>(
                name: "AccessPin",
                table: "CallingPoints",
                type: "int",
                nullable: true);

            migrationBuilder.AddColumn<DateTime>(
                name: "ActivationDate",
                table: "CallingPoints",
                type: "datetime2",
                nullable: true);

            migrationBuilder.AddColumn<Guid>(
                name: "AiVoiceArtistId",
                table: "CallingPoints",
                type: "uniqueidentifier",
                nullable: true);

            migrationBuilder.AddColumn<Guid>(
                name: "AudioPromptGreetingId",
                table: "CallingPoints",
                type: "uniqueidentifier",
                nullable: true);

            migrationBuilder.AddColumn<string>(
                name: "AuthName",
                table: "CallingPoints",
                type: "nvarchar(max)",
                nullable: true);

            // The column is NOT NULL, so rows already in CallingPoints get 0 here until something
            // writes a real interval.
            migrationBuilder.AddColumn<int>(
                name: "BillingIntervalMonths",
                table: "CallingPoints",
                type: "int",
                nullable: false,
                defaultValue: 0);

            migrationBuilder.AddColumn<DateTime>(
                name: "CeasedDate",
                table: "CallingPoints",
                type: "datetime2",
                nullable: true);

            migrationBuilder.AddColumn<int>(
                name: "ClosedHoursAction",
                table: "CallingPoints",
                type: "int",
                nullable: true);

            // ClosedHoursAnnouncementId gets an index and a foreign key to AudioPlayoutItems
            // further down. The column must exist before either can be created.
            migrationBuilder.AddColumn<Guid>(
                name: "ClosedHoursAnnouncementId",
                table: "CallingPoints",
                type: "uniqueidentifier",
                nullable: true);

            migrationBuilder.AddColumn<string>(
                name: "ClosedHoursJson",
                table: "CallingPoints",
                type: "nvarchar(max)",
                nullable: true);

            migrationBuilder.AddColumn<DateTime>(
                name: "ContractEndDate",
                table: "CallingPoints",
                type: "datetime2",
                nullable: true);

            migrationBuilder.AddColumn<DateTime>(
                name: "ContractStartDate",
                table: "CallingPoints",
                type: "datetime2",
                nullable: true);

            // The type nvarchar(2) and maxLength 2 agree, so a three-character value such as a
            // code with a trailing space is rejected by SQL Server rather than stored.
            migrationBuilder.AddColumn<string>(
                name: "CountryCode",
                table: "CallingPoints",
                type: "nvarchar(2)",
                maxLength: 2,
                nullable: true);

            // The default is DateTime's minimum value with Unspecified kind. datetime2 can hold
            // it, whereas the older datetime type starts far later and would reject it.
            migrationBuilder.AddColumn<DateTime>(
                name: "CreatedAtUtc",
                table: "CallingPoints",
                type: "datetime2",
                nullable: false,
                defaultValue: new DateTime(1, 1, 1, 0, 0, 0, 0, DateTimeKind.Unspecified));

            migrationBuilder.AddColumn<string>(
                name: "CreatedByUserId",
                table: "CallingPoints",
                type: "nvarchar(max)",
                nullable: true);

            migrationBuilder.AddColumn<string>(
                name: "CustomerInternalReference",
                table: "CallingPoints",
                type: "nvarchar(max)",
                nullable: false,
                defaultValue: "");

            // DDIId later gets a filtered unique index and a foreign key to PstnNumberAllocations.
            // It stays nullable so rows without a number are allowed.
            migrationBuilder.AddColumn<Guid>(
                name: "DDIId",
                table: "CallingPoints",
                type: "uniqueidentifier",
                nullable: true);

            migrationBuilder.AddColumn<DateTime>(
                name: "DeletedAtUtc",
                table: "CallingPoints",
                type: "datetime2",
                nullable: true);

            // Description is capped at 250 characters, while SharedVoicemail_Description further
            // down is nvarchar(max). The differing types are why the two are separate columns.
            migrationBuilder.AddColumn<string>(
                name: "Description",
                table: "CallingPoints",
                type: "nvarchar(250)",
                maxLength: 250,
                nullable: true);

            // DetectCallActions is a nullable bit, distinct from the int column
            // featureDetectCallActions added later. The two are separate columns with different
            // types.
            migrationBuilder.AddColumn<bool>(
                name: "DetectCallActions",
                table: "CallingPoints",
                type: "bit",
                nullable: true);

            // Entity Framework Core reads this column to decide which entity type each
            // CallingPoints row becomes. Stored values are limited to 21 characters, and rows
            // already present receive the defaultValue shown.
            migrationBuilder.AddColumn<string>(
                name: "Discriminator",
                table: "CallingPoints",
                type: "nvarchar(21)",
                maxLength: 21,
                nullable: false,
                defaultValue: "");

            migrationBuilder.AddColumn<Guid>(
                name: "DomainId",
                table: "CallingPoints",
                type: "uniqueidentifier",
                nullable: true);

            // Values are stored with two decimal places. SQL Server rounds extra digits on
            // conversion, so 12.345 is kept as 12.35, and the largest storable value is 16 digits
            // before the point.
            migrationBuilder.AddColumn<decimal>(
                name: "EarlyTerminationCharge",
                table: "CallingPoints",
                type: "decimal(18,2)",
                precision: 18,
                scale: 2,
                nullable: true);

            migrationBuilder.AddColumn<int>(
                name: "ExtensionNumber",
                table: "CallingPoints",
                type: "int",
                nullable: true);

            // ExtensionVoicemailId points back into CallingPoints itself through a
            // self-referencing foreign key created near the end.
            migrationBuilder.AddColumn<Guid>(
                name: "ExtensionVoicemailId",
                table: "CallingPoints",
                type: "uniqueidentifier",
                nullable: true);

            migrationBuilder.AddColumn<bool>(
                name: "GenerateCallSummary",
                table: "CallingPoints",
                type: "bit",
                nullable: true);

            migrationBuilder.AddColumn<Guid>(
                name: "HardwarePhoneId",
                table: "CallingPoints",
                type: "uniqueidentifier",
                nullable: true);

            migrationBuilder.AddColumn<bool>(
                name: "IsMobile",
                table: "CallingPoints",
                type: "bit",
                nullable: true);

            migrationBuilder.AddColumn<int>(
                name: "MinimumTermMonths",
                table: "CallingPoints",
                type: "int",
                nullable: true);

            migrationBuilder.AddColumn<DateTime>(
                name: "ModifiedAtUtc",
                table: "CallingPoints",
                type: "datetime2",
                nullable: true);

            migrationBuilder.AddColumn<string>(
                name: "ModifiedByUserId",
                table: "CallingPoints",
                type: "nvarchar(max)",
                nullable: true);

            migrationBuilder.AddColumn<string>(
                name: "NotificationEmailAddressesJson",
                table: "CallingPoints",
                type: "nvarchar(max)",
                nullable: true);

            // OrganisationId is NOT NULL, indexed further down and bound to Organisations with
            // Restrict. It is the one foreign key column on CallingPoints that no row may leave
            // empty.
            migrationBuilder.AddColumn<Guid>(
                name: "OrganisationId",
                table: "CallingPoints",
                type: "uniqueidentifier",
                nullable: false,
                defaultValue: new Guid("00000000-0000-0000-0000-000000000000"));

            migrationBuilder.AddColumn<Guid>(
                name: "OutboundPresentationNumberId",
                table: "CallingPoints",
                type: "uniqueidentifier",
                nullable: true);

            migrationBuilder.AddColumn<DateTime>(
                name: "PasswordChangedAt",
                table: "CallingPoints",
                type: "datetime2",
                nullable: true);

            migrationBuilder.AddColumn<string>(
                name: "PasswordHash",
                table: "CallingPoints",
                type: "nvarchar(max)",
                nullable: true);

            migrationBuilder.AddColumn<string>(
                name: "PhoneNumber",
                table: "CallingPoints",
                type: "nvarchar(max)",
                nullable: true);

            migrationBuilder.AddColumn<int>(
                name: "Priority",
                table: "CallingPoints",
                type: "int",
                nullable: true);

            migrationBuilder.AddColumn<bool>(
                name: "RecordCalls",
                table: "CallingPoints",
                type: "bit",
                nullable: true);

            migrationBuilder.AddColumn<bool>(
                name: "RecordIncoming",
                table: "CallingPoints",
                type: "bit",
                nullable: true);

            migrationBuilder.AddColumn<bool>(
                name: "RecordOutgoing",
                table: "CallingPoints",
                type: "bit",
                nullable: true);

            // As with SetupFee, the charge is non-nullable decimal(18,2), so existing rows read as
            // zero rather than null.
            migrationBuilder.AddColumn<decimal>(
                name: "RecurringCharge",
                table: "CallingPoints",
                type: "decimal(18,2)",
                precision: 18,
                scale: 2,
                nullable: false,
                defaultValue: 0m);

            migrationBuilder.AddColumn<string>(
                name: "Reference",
                table: "CallingPoints",
                type: "nvarchar(max)",
                nullable: false,
                defaultValue: "");

            migrationBuilder.AddColumn<int>(
                name: "Region",
                table: "CallingPoints",
                type: "int",
                nullable: true);

            migrationBuilder.AddColumn<int>(
                name: "RingTimeoutSeconds",
                table: "CallingPoints",
                type: "int",
                nullable: true);

            migrationBuilder.AddColumn<int>(
                name: "ServiceType",
                table: "CallingPoints",
                type: "int",
                nullable: false,
                defaultValue: 0);

            migrationBuilder.AddColumn<decimal>(
                name: "SetupFee",
                table: "CallingPoints",
                type: "decimal(18,2)",
                precision: 18,
                scale: 2,
                nullable: false,
                defaultValue: 0m);

            // The SharedVoicemail_ prefix keeps this value in its own column beside Description,
            // since the two differ in length limit.
            migrationBuilder.AddColumn<string>(
                name: "SharedVoicemail_Description",
                table: "CallingPoints",
                type: "nvarchar(max)",
                nullable: true);

            // The SingleLine_ columns hold the same-named values as AuthName, DDIId,
            // OutboundPresentationNumberId, PasswordChangedAt, PasswordHash and UserId, but in
            // separate columns. Each of the three key columns among them gets its own index and
            // foreign key below.
            migrationBuilder.AddColumn<string>(
                name: "SingleLine_AuthName",
                table: "CallingPoints",
                type: "nvarchar(max)",
                nullable: true);

            migrationBuilder.AddColumn<Guid>(
                name: "SingleLine_DDIId",
                table: "CallingPoints",
                type: "uniqueidentifier",
                nullable: true);

            migrationBuilder.AddColumn<Guid>(
                name: "SingleLine_OutboundPresentationNumberId",
                table: "CallingPoints",
                type: "uniqueidentifier",
                nullable: true);

            migrationBuilder.AddColumn<DateTime>(
                name: "SingleLine_PasswordChangedAt",
                table: "CallingPoints",
                type: "datetime2",
                nullable: true);

            migrationBuilder.AddColumn<string>(
                name: "SingleLine_PasswordHash",
                table: "CallingPoints",
                type: "nvarchar(max)",
                nullable: true);

            // The nvarchar(450) type matches the ASP.NET Core Identity key type of AspNetUsers.Id.
            // That keeps the foreign key added later valid and the column indexable within SQL
            // Server's index key size.
            migrationBuilder.AddColumn<string>(
                name: "SingleLine_UserId",
                table: "CallingPoints",
                type: "nvarchar(450)",
                nullable: true);

            migrationBuilder.AddColumn<int>(
                name: "Status",
                table: "CallingPoints",
                type: "int",
                nullable: false,
                defaultValue: 0);

            migrationBuilder.AddColumn<bool>(
                name: "TranscribeCalls",
                table: "CallingPoints",
                type: "bit",
                nullable: true);

            migrationBuilder.AddColumn<Guid>(
                name: "TrunkGroupId",
                table: "CallingPoints",
                type: "uniqueidentifier",
                nullable: true);

            // The type is nvarchar(450) for the same reason as SingleLine_UserId: it is both
            // indexed and bound to AspNetUsers.Id below.
            migrationBuilder.AddColumn<string>(
                name: "UserId",
                table: "CallingPoints",
                type: "nvarchar(450)",
                nullable: true);

            // VoicemailId is nullable, but non-null values must be unique across CallingPoints
            // because of the filtered unique index created later.
            migrationBuilder.AddColumn<Guid>(
                name: "VoicemailId",
                table: "CallingPoints",
                type: "uniqueidentifier",
                nullable: true);

            migrationBuilder.AddColumn<bool>(
                name: "WithholdOutbound",
                table: "CallingPoints",
                type: "bit",
                nullable: true);

            // The feature columns are nullable ints and are kept apart from the bit columns with
            // similar names, such as DetectCallActions and RecordIncoming. Each maps to its own
            // property.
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
                name: "featureRecordIncoming",
                table: "CallingPoints",
                type: "int",
                nullable: true);

            migrationBuilder.AddColumn<int>(
                name: "featureRecordOutgoing",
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

            migrationBuilder.AddColumn<int>(
                name: "featureWitholdOutbound",
                table: "CallingPoints",
                type: "int",
                nullable: true);

            // SipTrunks is rebuilt with its own billing, contract and audit columns and a
            // soft-delete IsDeleted flag. It starts out with no rows.
            migrationBuilder.CreateTable(
                name: "SipTrunks",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uniqueidentifier", nullable: false),
                    OrganisationId = table.Column<Guid>(type: "uniqueidentifier", nullable: false),
                    ActivationDate = table.Column<DateTime>(type: "datetime2", nullable: true),
                    BillingIntervalMonths = table.Column<int>(type: "int", nullable: false),
                    CeasedDate = table.Column<DateTime>(type: "datetime2", nullable: true),
                    Channels = table.Column<int>(type: "int", nullable: false),
                    ContractEndDate = table.Column<DateTime>(type: "datetime2", nullable: true),
                    ContractStartDate = table.Column<DateTime>(type: "datetime2", nullable: true),
                    CreatedAtUtc = table.Column<DateTime>(type: "datetime2", nullable: false),
                    CreatedByUserId = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    CustomerInternalReference = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    DeletedAtUtc = table.Column<DateTime>(type: "datetime2", nullable: true),
                    EarlyTerminationCharge = table.Column<decimal>(type: "decimal(18,2)", precision: 18, scale: 2, nullable: true),
                    IsDeleted = table.Column<bool>(type: "bit", nullable: false),
                    MinimumTermMonths = table.Column<int>(type: "int", nullable: true),
                    ModifiedAtUtc = table.Column<DateTime>(type: "datetime2", nullable: true),
                    ModifiedByUserId = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    RecurringCharge = table.Column<decimal>(type: "decimal(18,2)", precision: 18, scale: 2, nullable: false),
                    Reference = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    ServiceType = table.Column<int>(type: "int", nullable: false),
                    SetupFee = table.Column<decimal>(type: "decimal(18,2)", precision: 18, scale: 2, nullable: false),
                    Status = table.Column<int>(type: "int", nullable: false),
                    TrunkName = table.Column<string>(type: "nvarchar(max)", nullable: false)
                },
                constraints: table =>
                {
                    // Id is supplied by the application, since the column has no default or
                    // identity setting.
                    table.PrimaryKey("PK_SipTrunks", x => x.Id);
                    // With Restrict, SQL Server rejects deleting an organisation that still has
                    // trunks. The dependent rows must be removed first.
                    table.ForeignKey(
                        name: "FK_SipTrunks_Organisations_OrganisationId",
                        column: x => x.OrganisationId,
                        principalTable: "Organisations",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                });

            // Each foreign key column on CallingPoints gets an index. Lookups by that key, and the
            // checks SQL Server runs when a referenced row is deleted, can then seek instead of
            // scanning the table.
            migrationBuilder.CreateIndex(
                name: "IX_CallingPoints_AiVoiceArtistId",
                table: "CallingPoints",
                column: "AiVoiceArtistId");

            migrationBuilder.CreateIndex(
                name: "IX_CallingPoints_AudioPromptGreetingId",
                table: "CallingPoints",
                column: "AudioPromptGreetingId");

            migrationBuilder.CreateIndex(
                name: "IX_CallingPoints_ClosedHoursAnnouncementId",
                table: "CallingPoints",
                column: "ClosedHoursAnnouncementId");

            // The unique index is filtered to non-null values. Many rows can leave DDIId empty
            // while no two rows share the same DDIId; without the filter, SQL Server would allow
            // only one NULL.
            migrationBuilder.CreateIndex(
                name: "IX_CallingPoints_DDIId",
                table: "CallingPoints",
                column: "DDIId",
                unique: true,
                filter: "[DDIId] IS NOT NULL");

            migrationBuilder.CreateIndex(
                name: "IX_CallingPoints_DomainId",
                table: "CallingPoints",
                column: "DomainId");

            migrationBuilder.CreateIndex(
                name: "IX_CallingPoints_ExtensionVoicemailId",
                table: "CallingPoints",
                column: "ExtensionVoicemailId");

            migrationBuilder.CreateIndex(
                name: "IX_CallingPoints_HardwarePhoneId",
                table: "CallingPoints",
                column: "HardwarePhoneId");

            migrationBuilder.CreateIndex(
                name: "IX_CallingPoints_OrganisationId",
                table: "CallingPoints",
                column: "OrganisationId");

            migrationBuilder.CreateIndex(
                name: "IX_CallingPoints_OutboundPresentationNumberId",
                table: "CallingPoints",
                column: "OutboundPresentationNumberId");

            // The SingleLine_ key columns get plain, non-unique indexes. So, unlike DDIId, two
            // rows may share a SingleLine_DDIId value.
            migrationBuilder.CreateIndex(
                name: "IX_CallingPoints_SingleLine_DDIId",
                table: "CallingPoints",
                column: "SingleLine_DDIId");

            migrationBuilder.CreateIndex(
                name: "IX_CallingPoints_SingleLine_OutboundPresentationNumberId",
                table: "CallingPoints",
                column: "SingleLine_OutboundPresentationNumberId");

            migrationBuilder.CreateIndex(
                name: "IX_CallingPoints_SingleLine_UserId",
                table: "CallingPoints",
                column: "SingleLine_UserId");

            migrationBuilder.CreateIndex(
                name: "IX_CallingPoints_TrunkGroupId",
                table: "CallingPoints",
                column: "TrunkGroupId");

            migrationBuilder.CreateIndex(
                name: "IX_CallingPoints_UserId",
                table: "CallingPoints",
                column: "UserId");

            // The filter makes the index unique only among non-null values. So at most one
            // CallingPoints row can point at a given voicemail row, while any number of rows can
            // leave VoicemailId empty.
            migrationBuilder.CreateIndex(
                name: "IX_CallingPoints_VoicemailId",
                table: "CallingPoints",
                column: "VoicemailId",
                unique: true,
                filter: "[VoicemailId] IS NOT NULL");

            // This index backs the SipTrunks-to-Organisations foreign key created with the table.
            migrationBuilder.CreateIndex(
                name: "IX_SipTrunks_OrganisationId",
                table: "SipTrunks",
                column: "OrganisationId");

            // Adding a constraint checks existing rows. Every non-null SingleLineId in
            // AudioPlayoutItems must match an Id already in CallingPoints, or this step fails.
            migrationBuilder.AddForeignKey(
                name: "FK_AudioPlayoutItems_CallingPoints_SingleLineId",
                table: "AudioPlayoutItems",
                column: "SingleLineId",
                principalTable: "CallingPoints",
                principalColumn: "Id",
                onDelete: ReferentialAction.Restrict);

            migrationBuilder.AddForeignKey(
                name: "FK_CallingPoints_AiVoiceArtists_AiVoiceArtistId",
                table: "CallingPoints",
                column: "AiVoiceArtistId",
                principalTable: "AiVoiceArtists",
                principalColumn: "Id",
                onDelete: ReferentialAction.Restrict);

            migrationBuilder.AddForeignKey(
                name: "FK_CallingPoints_AspNetUsers_SingleLine_UserId",
                table: "CallingPoints",
                column: "SingleLine_UserId",
                principalTable: "AspNetUsers",
                principalColumn: "Id",
                onDelete: ReferentialAction.Restrict);

            migrationBuilder.AddForeignKey(
                name: "FK_CallingPoints_AspNetUsers_UserId",
                table: "CallingPoints",
                column: "UserId",
                principalTable: "AspNetUsers",
                principalColumn: "Id",
                onDelete: ReferentialAction.Restrict);

            // CallingPoints and AudioPlayoutItems now reference each other in both directions.
            // Restrict on each side avoids the cycle that SQL Server rejects for cascading
            // deletes.
            migrationBuilder.AddForeignKey(
                name: "FK_CallingPoints_AudioPlayoutItems_AudioPromptGreetingId",
                table: "CallingPoints",
                column: "AudioPromptGreetingId",
                principalTable: "AudioPlayoutItems",
                principalColumn: "Id",
                onDelete: ReferentialAction.Restrict);

            migrationBuilder.AddForeignKey(
                name: "FK_CallingPoints_AudioPlayoutItems_ClosedHoursAnnouncementId",
                table: "CallingPoints",
                column: "ClosedHoursAnnouncementId",
                principalTable: "AudioPlayoutItems",
                principalColumn: "Id",
                onDelete: ReferentialAction.Restrict);

            // These two keys reference CallingPoints from CallingPoints. SQL Server does not allow
            // a cascading delete on a self-reference, and with Restrict a row cannot be deleted
            // while another row points at it.
            migrationBuilder.AddForeignKey(
                name: "FK_CallingPoints_CallingPoints_ExtensionVoicemailId",
                table: "CallingPoints",
                column: "ExtensionVoicemailId",
                principalTable: "CallingPoints",
                principalColumn: "Id",
                onDelete: ReferentialAction.Restrict);

            migrationBuilder.AddForeignKey(
                name: "FK_CallingPoints_CallingPoints_VoicemailId",
                table: "CallingPoints",
                column: "VoicemailId",
                principalTable: "CallingPoints",
                principalColumn: "Id",
                onDelete: ReferentialAction.Restrict);

            migrationBuilder.AddForeignKey(
                name: "FK_CallingPoints_Domains_DomainId",
                table: "CallingPoints",
                column: "DomainId",
                principalTable: "Domains",
                principalColumn: "Id",
                onDelete: ReferentialAction.Restrict);

            migrationBuilder.AddForeignKey(
                name: "FK_CallingPoints_HardwarePhones_HardwarePhoneId",
                table: "CallingPoints",
                column: "HardwarePhoneId",
                principalTable: "HardwarePhones",
                principalColumn: "Id",
                onDelete: ReferentialAction.Restrict);

            // Bound with Restrict like the rest: an organisation cannot be deleted while any
            // CallingPoints row still carries its OrganisationId.
            migrationBuilder.AddForeignKey(
                name: "FK_CallingPoints_Organisations_OrganisationId",
                table: "CallingPoints",
                column: "OrganisationId",
                principalTable: "Organisations",
                principalColumn: "Id",
                onDelete: ReferentialAction.Restrict);

            // Four columns reference PstnNumberAllocations: DDIId, OutboundPresentationNumberId
            // and their SingleLine_ counterparts. A number allocation cannot be deleted while any
            // of the four still refers to it.
            migrationBuilder.AddForeignKey(
                name: "FK_CallingPoints_PstnNumberAllocations_DDIId",
                table: "CallingPoints",
                column: "DDIId",
                principalTable: "PstnNumberAllocations",
                principalColumn: "Id",
                onDelete: ReferentialAction.Restrict);

            migrationBuilder.AddForeignKey(
                name: "FK_CallingPoints_PstnNumberAllocations_OutboundPresentationNumberId",
                table: "CallingPoints",
                column: "OutboundPresentationNumberId",
                principalTable: "PstnNumberAllocations",
                principalColumn: "Id",
                onDelete: ReferentialAction.Restrict);

            migrationBuilder.AddForeignKey(
                name: "FK_CallingPoints_PstnNumberAllocations_SingleLine_DDIId",
                table: "CallingPoints",
                column: "SingleLine_DDIId",
                principalTable: "PstnNumberAllocations",
                principalColumn: "Id",
                onDelete: ReferentialAction.Restrict);

            migrationBuilder.AddForeignKey(
                name: "FK_CallingPoints_PstnNumberAllocations_SingleLine_OutboundPresentationNumberId",
                table: "CallingPoints",
                column: "SingleLine_OutboundPresentationNumberId",
                principalTable: "PstnNumberAllocations",
                principalColumn: "Id",
                onDelete: ReferentialAction.Restrict);

            migrationBuilder.AddForeignKey(
                name: "FK_CallingPoints_TrunkGroups_TrunkGroupId",
                table: "CallingPoints",
                column: "TrunkGroupId",
                principalTable: "TrunkGroups",
                principalColumn: "Id",
                onDelete: ReferentialAction.Restrict);

            // The ExtensionId columns released at the start of Down are rebound here to
            // CallingPoints. Their existing values must match CallingPoints ids for the
            // constraints to be created.
            migrationBuilder.AddForeignKey(
                name: "FK_CallPackageAssignments_CallingPoints_ExtensionId",
                table: "CallPackageAssignments",
                column: "ExtensionId",
                principalTable: "CallingPoints",
                principalColumn: "Id",
                onDelete: ReferentialAction.Restrict);

            migrationBuilder.AddForeignKey(
                name: "FK_DirectoryAccessPermissions_CallingPoints_ExtensionId",
                table: "DirectoryAccessPermissions",
                column: "ExtensionId",
                principalTable: "CallingPoints",
                principalColumn: "Id",
                onDelete: ReferentialAction.Restrict);

            migrationBuilder.AddForeignKey(
                name: "FK_ExtensionCrmConfigurations_CallingPoints_ExtensionId",
                table: "ExtensionCrmConfigurations",
                column: "ExtensionId",
                principalTable: "CallingPoints",
                principalColumn: "Id",
                onDelete: ReferentialAction.Restrict);

            migrationBuilder.AddForeignKey(
                name: "FK_ExtensionRefreshTokens_CallingPoints_ExtensionId",
                table: "ExtensionRefreshTokens",
                column: "ExtensionId",
                principalTable: "CallingPoints",
                principalColumn: "Id",
                onDelete: ReferentialAction.Restrict);

            migrationBuilder.AddForeignKey(
                name: "FK_ExtensionUsagePeriods_CallingPoints_ExtensionId",
                table: "ExtensionUsagePeriods",
                column: "ExtensionId",
                principalTable: "CallingPoints",
                principalColumn: "Id",
                onDelete: ReferentialAction.Restrict);

            migrationBuilder.AddForeignKey(
                name: "FK_MobileAppLines_CallingPoints_ExtensionId",
                table: "MobileAppLines",
                column: "ExtensionId",
                principalTable: "CallingPoints",
                principalColumn: "Id",
                onDelete: ReferentialAction.Restrict);

            // This is the last rebinding. VoicemailUserAccess.VoicemailId now references
            // CallingPoints, the same table that holds the rows named by
            // CallingPoints.VoicemailId.
            migrationBuilder.AddForeignKey(
                name: "FK_VoicemailUserAccess_CallingPoints_VoicemailId",
                table: "VoicemailUserAccess",
                column: "VoicemailId",
                principalTable: "CallingPoints",
                principalColumn: "Id",
                onDelete: ReferentialAction.Restrict);
        }
    }
}
