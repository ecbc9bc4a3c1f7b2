using DataModels.DbContext;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;

#nullable disable

namespace DataModels.Migrations
{
    public partial class AddSingleLineSupport : Migration
    {
        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.DropForeignKey(
                name: "FK_CallingPoints_AspNetUsers_SingleLine_UserId",
                table: "CallingPoints");

            migrationBuilder.DropForeignKey(
                name: "FK_CallingPoints_CallingPoints_VoicemailId",
                table: "CallingPoints");

            migrationBuilder.DropForeignKey(
                name: "FK_CallingPoints_Domains_DomainId",
                table: "CallingPoints");

            migrationBuilder.DropForeignKey(
                name: "FK_CallingPoints_PstnNumberAllocations_SingleLine_DDIId",
                table: "CallingPoints");

            migrationBuilder.DropForeignKey(
                name: "FK_CallingPoints_PstnNumberAllocations_SingleLine_OutboundPresentationNumberId",
                table: "CallingPoints");

            migrationBuilder.DropTable(
                name: "SipProvisioningTokens");

            migrationBuilder.DropIndex(
                name: "IX_CallingPoints_DomainId",
                table: "CallingPoints");

            migrationBuilder.DropIndex(
                name: "IX_CallingPoints_ExtensionVoicemailId",
                table: "CallingPoints");

            migrationBuilder.DropIndex(
                name: "IX_CallingPoints_SingleLine_DDIId",
                table: "CallingPoints");

            migrationBuilder.DropIndex(
                name: "IX_CallingPoints_SingleLine_OutboundPresentationNumberId",
                table: "CallingPoints");

            migrationBuilder.DropIndex(
                name: "IX_CallingPoints_SingleLine_UserId",
                table: "CallingPoints");

            migrationBuilder.DropIndex(
                name: "IX_CallingPoints_VoicemailId",
                table: "CallingPoints");

            migrationBuilder.DropColumn(
                name: "DomainId",
                table: "CallingPoints");

            migrationBuilder.DropColumn(
                name: "RecordIncoming",
                table: "CallingPoints");

            migrationBuilder.DropColumn(
                name: "RecordOutgoing",
                table: "CallingPoints");

            migrationBuilder.DropColumn(
                name: "SingleLine_AuthName",
                table: "CallingPoints");

            migrationBuilder.DropColumn(
                name: "SingleLine_DDIId",
                table: "CallingPoints");

            migrationBuilder.DropColumn(
                name: "SingleLine_OutboundPresentationNumberId",
                table: "CallingPoints");

            migrationBuilder.DropColumn(
                name: "SingleLine_PasswordChangedAt",
                table: "CallingPoints");

            migrationBuilder.DropColumn(
                name: "SingleLine_PasswordHash",
                table: "CallingPoints");

            migrationBuilder.DropColumn(
                name: "SingleLine_UserId",
                table: "CallingPoints");

            migrationBuilder.DropColumn(
                name: "VoicemailId",
                table: "CallingPoints");

            migrationBuilder.DropColumn(
                name: "WithholdOutbound",
                table: "CallingPoints");

            migrationBuilder.CreateIndex(
                name: "IX_CallingPoints_ExtensionVoicemailId",
                table: "CallingPoints",
                column: "ExtensionVoicemailId",
                unique: true,
                filter: "[ExtensionVoicemailId] IS NOT NULL");
        }
    }
}
