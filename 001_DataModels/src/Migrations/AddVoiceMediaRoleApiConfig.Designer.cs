using DataModels.DbContext;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;

#nullable disable

namespace DataModels.Migrations
{
    [DbContext(typeof(SqlDbContext))]
    [Migration("20260103065909_AddVoiceMediaRoleApiConfig")]
    public partial class AddVoiceMediaRoleApiConfig : Migration
    {
        /// <inheritdoc />
        protected override void Up( MigrationBuilder migrationBuilder )
        {
            migrationBuilder.AddColumn<int>(
                name: "VoiceMediaRole_ApiPort",
                table: "ServerRoles",
                type: "int",
                nullable: true );

            migrationBuilder.AddColumn<bool>(
                name: "VoiceMediaRole_UseHttps",
                table: "ServerRoles",
                type: "bit",
                nullable: true );

            // Set defaults for existing VoiceMediaRole records
            migrationBuilder.Sql( @"
                UPDATE ServerRoles
                SET VoiceMediaRole_UseHttps = 1, VoiceMediaRole_ApiPort = 8443
                WHERE Discriminator = 'VoiceMediaRole'
            " );
        }

        /// <inheritdoc />
        protected override void Down( MigrationBuilder migrationBuilder )
        {
            migrationBuilder.DropColumn(
                name: "VoiceMediaRole_ApiPort",
                table: "ServerRoles" );

            migrationBuilder.DropColumn(
                name: "VoiceMediaRole_UseHttps",
                table: "ServerRoles" );
        }
    }
}
