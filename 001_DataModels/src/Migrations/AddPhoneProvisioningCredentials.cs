/*
 * Adds two nullable text columns for phone provisioning credentials to the HardwarePhones table,
 * and removes them when the migration is rolled back; the attributes bind it to SqlDbContext and
 * give the id EF Core uses to order migrations.
 */
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;

#nullable disable

namespace DataModels.Migrations
{
    [DbContext(typeof(DataModels.DbContext.SqlDbContext))]
    [Migration("20260409201303_AddPhoneProvisioningCredentials")]
    public partial class AddPhoneProvisioningCredentials : Migration
    {
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // The columns are nullable, so existing phone rows get null and no default value is
            // needed.
            migrationBuilder.AddColumn<string>(
                name: "ProvisioningPassword",
                table: "HardwarePhones",
                type: "nvarchar(max)",
                nullable: true);

            migrationBuilder.AddColumn<string>(
                name: "ProvisioningUsername",
                table: "HardwarePhones",
                type: "nvarchar(max)",
                nullable: true);
        }

        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Rolling back drops both columns, so any credentials stored in them are lost.
            migrationBuilder.DropColumn(
                name: "ProvisioningPassword",
                table: "HardwarePhones");

            migrationBuilder.DropColumn(
                name: "ProvisioningUsername",
                table: "HardwarePhones");
        }
    }
}
